// Quad mesh with Rhino, edge / point / structural silicone restraints, spacer.
using Galreren.Model.Restrains;
using GlassHopper.Components;
using GlassHopper.Definitions;
using GlassHopper.Helpers;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Xunit;
using static Galreren.Model.Restrains.GeometryRestrain;

namespace GlassHopper.Tests
{
    public class LoadsRestraintTests
    {
        /// <summary>A flat grid mesh of nx x ny quads of side s in plane XY (vertex (i, j) at index j*(nx+1)+i).</summary>
        static Mesh Grid(int nx = 10, int ny = 20, double s = 100)
        {
            // With the defaults: 11 × 21 = 231 vertices and 200 quads over 1000 × 2000.
            var m = new Mesh();
            for (int j = 0; j <= ny; j++)
                for (int i = 0; i <= nx; i++) m.Vertices.Add(i * s, j * s, 0);
            for (int j = 0; j < ny; j++)
                for (int i = 0; i < nx; i++) { int a = j * (nx + 1) + i; m.Faces.AddFace(a, a + 1, a + nx + 2, a + nx + 1); }
            return m;
        }

        static LineCurve Line(double x0, double y0, double x1, double y1) => new LineCurve(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0));

        /// <summary>
        /// The output items are GH_Restraint wrappers, and only the GeometryRestrain inside is
        /// compared.
        /// </summary>
        static List<GeometryRestrain> Restraints(GH_Component c) => c.Out(0).Cast<GH_Restraint>().Select(r => r.Value).ToList();

        /// <summary>
        /// A restrained DOF shows as its name and a spring as "Dof=stiffness" rounded to 6 places,
        /// e.g. "X=2 Y".
        /// </summary>
        static string Dofs(GeometryRestrain r) => string.Join(" ", r.Restrains.Select(d => d.IsRestrained ? $"{d.Dof}" : $"{d.Dof}={Math.Round(d.Stiffness, 6)}"));

        [Fact]
        public void QuadMeshMeshesThePaneAtTheFaceSizeWithinThePlanLimits()
        {
            var doc = LoadsTests.Doc();
            // The sign-out comes first, so the first component has to report the missing
            // authentication.
            Host.SignOut();
            var early = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane());
            doc.Solve();
            Assert.Equal("Not authenticated. Please use Auth Component to authenticate.", Assert.Single(early.Errors()));

            doc.SignIn();
            var mesh = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(), 100.0);
            var small = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(), 40.0);
            // 3000 × 3000 = 9e6 mm², above the plan's 6e6 limit.
            var big = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(3000, 3000));
            // Hole centre on the grid node (500, 1000) with r = 50, under the default plan that
            // allows no holes.
            var hole = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(), null, new Point3d(500, 1000, 0), 50.0);
            // an internal edge 300 mm above the pane: its cutter does not reach the pane, nothing is split
            var edgeOff = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(), null, null, null, null, new LineCurve(new Point3d(0, 1000, 300), new Point3d(1000, 1000, 300)));
            var noSurface = doc.Add(new QuadMeshRhinoComponent());
            noSurface.Params.Input[0].SetPersistentData(new object[] { null }); // a null item, e.g. from a failed upstream component
            doc.Solve();
            doc.WaitIdle(30000, 300);
            // 1000 x 2000 mm at 100 mm: 10 x 20 quads, 11 x 21 = 231 vertices
            var m = mesh.Out<Mesh>(0);
            Assert.Equal((231, 200, 0), (m.Vertices.Count, m.Faces.Count, m.Faces.Count(f => f.IsTriangle)));
            Assert.Empty(mesh.Errors());
            Assert.Empty(edgeOff.Errors());
            Assert.Equal(231, edgeOff.Out<Mesh>(0).Vertices.Count);
            Assert.Equal("Wrong face size, 40 [mm] less than minor value 50 [mm]", Assert.Single(small.Errors()));
            // the free plan: at most 6e6 mm² and no holes
            Assert.Equal("Analysis limits. The maximum area has been exceeded, 9000000 [mm²] greater than 6000000 [mm²].", Assert.Single(big.Errors()));
            Assert.Equal("Analysis limits. The maximum number of holes has been exceeded, 1 greater than 0.", Assert.Single(hole.Errors()));
            Assert.Equal("Missing surface.", Assert.Single(noSurface.Errors()));
            Assert.Empty(noSurface.Out(0));
        }

        [Fact]
        public void QuadMeshCutsTheHolesThePlanAllows()
        {
            // a plan that allows one hole: the hole r = 150 at the grid node (500, 1000) drops the 4 quads
            // around it (centres 70.7 mm away) and their shared node: 196 quads, 230 vertices
            string Plan(string json) => HttpClientFactory.PutAsync(GlassHopperLoader.AppsApiServerUri, GlassHopperLoader.AppsApiPath + "test/plan-limits", json, true, true).Result.StatusCode.ToString();
            // The finally restores the limits, so later tests see the default plan even when an
            // assertion here fails.
            try
            {
                Assert.Equal("OK", Plan("{\"maxHoles\": 1}"));
                var doc = LoadsTests.Doc();
                doc.SignIn();
                var holed = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(), null, new Point3d(500, 1000, 0), 150.0);
                // a 200 x 200 pane lies wholly inside the sphere r + 2 x face size around its hole
                var smallHoled = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(200, 200), null, new Point3d(100, 100, 0), 20.0);
                doc.Solve();
                doc.WaitIdle(30000, 300);
                var h = holed.Out<Mesh>(0);
                Assert.Equal((230, 196), (h.Vertices.Count, h.Faces.Count));
                // Below 149 rather than 150, to leave room for rounding on the hole boundary.
                Assert.All(h.Vertices, v => Assert.True(new Point3d(v.X, v.Y, 0).DistanceTo(new Point3d(500, 1000, 0)) > 149));
                Assert.Empty(smallHoled.Errors());
                Assert.All(smallHoled.Out<Mesh>(0).Vertices, v => Assert.True(new Point3d(v.X, v.Y, 0).DistanceTo(new Point3d(100, 100, 0)) > 19));
                // in metres a hole r = 0.05 at the node drops no quad (centres 0.0707 away), as r = 50 in millimetres
                doc = LoadsTests.Doc(0, UnitSystem.Meters);
                // A 1 × 2 m pane at 0.1 m is the same 10 × 20 grid as 1000 × 2000 at 100 mm.
                var metres = doc.Add(new QuadMeshRhinoComponent(), LoadsTests.Pane(1, 2), 0.1, new Point3d(0.5, 1, 0), 0.05);
                doc.Solve();
                Assert.Equal((231, 200), (metres.Out<Mesh>(0).Vertices.Count, metres.Out<Mesh>(0).Faces.Count));
            }
            finally { Plan("null"); }
        }

        [Fact]
        public void EdgeRestraintsTakeTheVerticesWithinTheToleranceOfTheCurve()
        {
            var doc = LoadsTests.Doc();
            // Per the expectations: 2.0 is an X spring, -1.0 fixes Y and 0.0 leaves Z free.
            var springs = doc.Add(new EdgeRestraintComponent(), Grid(), Line(0, 0, 1000, 0), 2.0, -1.0, 0.0);
            // The tolerance of 150 reaches the next row of vertices, 100 away.
            var wide = doc.Add(new EdgeRestraintComponent(), Grid(), Line(0, 0, 1000, 0), null, null, null, 150.0);
            var simple = doc.Add(new EdgeRestraintByTypeComponent(), Grid(), Line(0, 0, 0, 2000), (int)EdgeSupport.Simple);
            var fixedEdge = doc.Add(new EdgeRestraintByTypeComponent(), Grid(), Line(0, 0, 0, 2000), (int)EdgeSupport.Fixed, 150.0);
            var none = doc.Add(new EdgeRestraintByTypeComponent(), Grid(), Line(0, 0, 0, 2000), (int)EdgeSupport.None);
            doc.Solve();
            // bottom edge: the 11 vertices at y = 0; X spring 2 MPa, Y fixed, Z free; x along the curve, z the normal
            var r = Restraints(springs);
            Assert.Equal(11, r.Count);
            Assert.All(r, x => Assert.Equal(("X=2 Y", 0.0, 1.0), (Dofs(x), x.CoordinateSystem.Origin.Y, x.CoordinateSystem.V1.X)));
            Assert.Equal(22, Restraints(wide).Count); // tolerance 150 also takes the row y = 100
            // left edge: 21 vertices at x = 0; Simple = Z fixed, Fixed = all six (rows x = 0 and x = 100 within 150)
            Assert.All(Restraints(simple), x => Assert.Equal(("Z", EdgeSupport.Simple, 0.0), (Dofs(x), x.Origin, x.CoordinateSystem.Origin.X)));
            Assert.Equal(21, Restraints(simple).Count);
            Assert.Equal(42, Restraints(fixedEdge).Count);
            Assert.Equal("X Y Z ReX ReY ReZ", Dofs(Restraints(fixedEdge)[0]));
            Assert.Empty(Restraints(none));

            // Inches: spring inputs are read as psi.
            doc = LoadsTests.Doc(1, UnitSystem.Inches);
            springs = doc.Add(new EdgeRestraintComponent(), Grid(), Line(0, 0, 1000, 0), 1000.0, -1.0);
            doc.Solve();
            Assert.Equal("X=6.894757 Y", Dofs(Restraints(springs)[0])); // 1000 psi = 6.894757 MPa
        }

        [Fact]
        public void PointRestraintTakesTheVertexNearThePoint()
        {
            var doc = LoadsTests.Doc();
            // default tolerance 0.01 m = 10 mm in a mm document: the vertex (0, 0) 3 mm away is taken
            var byDefault = doc.Add(new PointRestraintComponent(), Grid(), new Point3d(3, 0, 0), 2.0, -1.0);
            // A tolerance of 1 excludes the vertex 3 away, so no restraint is made.
            var tight = doc.Add(new PointRestraintComponent(), Grid(), new Point3d(3, 0, 0), 2.0, null, null, null, null, 1.0);
            // (1000, 2000) is the grid's far corner vertex; the vector sets the local X direction.
            var oriented = doc.Add(new PointRestraintComponent(), Grid(), new Point3d(1000, 2000, 0), null, null, -1.0, new Vector3d(0, 1, 0));
            doc.Solve();
            var r = Assert.Single(Restraints(byDefault));
            Assert.Equal(("ReX=2 ReY", 0.0, ConstrainedSides.Side1), (Dofs(r), r.CoordinateSystem.Origin.X, r.ConstrainedSide));
            Assert.Empty(Restraints(tight));
            // X given along Y, the normal +Z: local Y = Z x X = -X
            var o = Assert.Single(Restraints(oriented)).CoordinateSystem;
            // V1 = (0, 1, 0), V3 = (0, 0, 1), V2 = V3 × V1 = (-1, 0, 0).
            Assert.Equal((1.0, -1.0, 1.0, 1000.0), (o.V1.Y, o.V2.X, o.V3.Z, o.Origin.X));

            // imperial springs psi -> MPa as the edge restraint: 1000 psi = 6.894757 MPa
            doc = LoadsTests.Doc(1, UnitSystem.Inches);
            byDefault = doc.Add(new PointRestraintComponent(), Grid(), new Point3d(0, 0, 0), 1000.0);
            doc.Solve();
            Assert.Equal("ReX=6.894757", Dofs(Assert.Single(Restraints(byDefault))));
        }

        [Fact]
        public void SealStiffnessIsEWidthOverThicknessTimesTheTributaryLength()
        {
            var doc = LoadsTests.Doc();
            // Width 12, thickness 6, modulus 1.4, and 1 as the constrained surface.
            var seal = doc.Add(new SealRestraintComponent(), Grid(), Line(0, 0, 1000, 0), 12.0, 6.0, 1.4, 1);
            // Zero width gives zero stiffness, which yields a remark and no restraints, not an
            // error.
            var zero = doc.Add(new SealRestraintComponent(), Grid(), Line(0, 0, 1000, 0), 0.0, 6.0, 1.4);
            doc.Solve();
            // k = 1.4 MPa * 12 / 6 = 2.8 N/mm² per mm of edge: ends 50 mm -> 140 N/mm, inner vertices 100 mm -> 280 N/mm
            var r = Restraints(seal);
            // Each vertex takes half the spacing to each neighbour: ends 2.8 × 50, inner ones 2.8
            // × 100.
            Assert.Equal(new[] { "UxUy=140" }.Concat(Enumerable.Repeat("UxUy=280", 9)).Append("UxUy=140"), r.Select(Dofs));
            Assert.Equal(Enumerable.Range(0, 11).Select(i => i * 100.0), r.Select(x => x.CoordinateSystem.Origin.X));
            Assert.All(r, x => Assert.Equal((ConstrainedSides.Front, 1), (x.ConstrainedSide, x.ConstrainedSurfaces.Single())));
            Assert.Empty(Restraints(zero));
            Assert.Equal("Stiffness is zero so no restrains added.", Assert.Single(zero.RuntimeMessages(GH_RuntimeMessageLevel.Remark)));

            // the same seal on the same edge in a metre document
            doc = LoadsTests.Doc(0, UnitSystem.Meters);
            // 0.012 / 0.006 keeps the ratio at 2; stiffness must come out equal to the millimetre
            // case after rounding.
            seal = doc.Add(new SealRestraintComponent(), Grid(s: 0.1), Line(0, 0, 1, 0), 0.012, 0.006, 1.4, 1);
            doc.Solve();
            Assert.Equal(r.Select(x => Math.Round(x.Restrains.Single().Stiffness)), Restraints(seal).Select(x => Math.Round(x.Restrains.Single().Stiffness)));
        }

        [Fact]
        public void VerticesAlongCurveAreThoseWithinTheToleranceSortedByParameter()
        {
            // mesh vertices (0,0) (100,0) (200,0.5) (300,20); curve from x = 300 back to x = 0 along y = 0
            var m = new Mesh();
            foreach (var (x, y) in new[] { (0.0, 0.0), (100.0, 0.0), (200.0, 0.5), (300.0, 20.0) }) m.Vertices.Add(x, y, 0);
            var found = new List<(Point3d point, int index, double parameter)>();
            // Tolerance 1: (200, 0.5) is inside and (300, 20) is not. The curve starts at x = 300,
            // so index 2 comes first by parameter.
            SealRestraintComponent.GetVerticesAlongCurve(m, Line(300, 0, 0, 0), 1.0, ref found);
            Assert.Equal(new[] { 2, 1, 0 }, found.Select(f => f.index));
            // "found" is refilled, not appended to: with 0.1 only the two vertices on y = 0
            // remain.
            SealRestraintComponent.GetVerticesAlongCurve(m, Line(300, 0, 0, 0), 0.1, ref found);
            Assert.Equal(new[] { 1, 0 }, found.Select(f => f.index));
        }

        [Fact]
        public void SpacerTakesWidthInMillimetresAndRefusesBadValues()
        {
            var doc = LoadsTests.Doc(0, UnitSystem.Meters);
            // Width 0.012 m is converted to 12 mm, while the modulus 2.5 is passed through
            // unchanged.
            var spacer = doc.Add(new SpacerComponent(), 0.012, 2.5);
            // A zero width is refused.
            var width = doc.Add(new SpacerComponent(), 0.0);
            // A negative modulus is refused; the width keeps its default.
            var modulus = doc.Add(new SpacerComponent(), null, -1.0);
            doc.Solve();
            var s = spacer.Out<SpacerRestrain>(0); // 0.012 m = 12 mm
            Assert.Equal((12.0, 2.5), (Math.Round(s.Width, 9), s.ElasticModulus));
            Assert.Equal("Width must be a positive value.", Assert.Single(width.Errors()));
            Assert.Equal("Elastic modulus must not be a negative value.", Assert.Single(modulus.Errors()));
        }
    }
}
