// Glass Analysis, Result and Checks Extractors, Test Assert, upgrades, GH types; saving and reopening in AnalysisPersistenceTests.
using Galreren.Model.Combinations;
using Galreren.Model.Elements;
using Galreren.Model.Restrains;
using GlassHopper.Components;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Helpers;
using GlassHopper.Types;
using GlassHopper.Upgrade;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using Gp = Galreren.Geometry;

namespace GlassHopper.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Handles to the parts of the built document, so tests can rewire or change single inputs.
        /// </summary>
        internal sealed class Model
        {
            public GH_Document Doc;
            public GlassAnalysisComponentBase Analysis;
            public GH_Component Layer, Strat, Wind, Uls, Sls, Mesh, Temps, Job;
            public Brep Pane;
        }

        /// <summary>
        /// A straight edge in the XY plane at z = 0, in document millimetres.
        /// </summary>
        internal static LineCurve Edge(double x0, double y0, double x1, double y1) => new(new Line(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)));

        /// <summary>Signed in, a 1000 x 2000 mm pane (100 mm quads: 11 x 21 = 231 nodes) simply supported on its edges, EN 16612,
        /// glass 10 mm (or 6 / PVB catalogue 0.76 / 6), wind pressure 1 kPa; ULS "Strength" = 1.5 wind, SLS "Deflection" = 1.0 wind.</summary>
        internal static Model Build<T>(bool laminated = false) where T : GlassAnalysisComponentBase, new()
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            var m = new Model { Doc = doc, Pane = Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 2000, 0), new Point3d(0, 2000, 0), 0.01) };
            doc.Add(new UnitsComponent());
            var standard = doc.Add(new StandardEN16612Component());
            var glass = doc.Add(new MaterialEN16612GlassComponent());
            m.Strat = doc.Add(new StratigraphyComponent());
            // A laminated pane is three layers: 6 mm glass, a 0.76 mm interlayer and 6 mm glass.
            var layers = laminated ? new[] { doc.Add(new LayerComponent(), null, 6.0), doc.Add(new LayerComponent(), null, 0.76), doc.Add(new LayerComponent(), null, 6.0) } : new[] { doc.Add(new LayerComponent(), null, 10.0) };
            foreach (var l in layers) { l.Wire(0, glass); m.Strat.Wire(0, l); }
            m.Layer = layers[0];
            // The middle layer loses the glass material and takes catalogue interlayer item 0
            // instead.
            if (laminated) { layers[1].Params.Input[0].RemoveAllSources(); layers[1].Wire(0, doc.Add(new InterlayerCatalogueComponent(), 0)); }
            m.Wind = doc.Add(new LoadWindComponent(), 1.0);
            // Coefficient inputs used by the tests: 0 is self weight (0 here), 1 is wind pressure,
            // 2 is wind suction, 6 is the point load. Input 15 is the name and 16 the usage; usage
            // 1 gives ULTIMATE_ULS and usage 2 a serviceability state.
            m.Uls = doc.Add(new LoadCombinationComponent(), 0.0, 1.5);
            m.Uls.Params.Input[15].SetPersistentData("ULS");
            m.Uls.Params.Input[16].SetPersistentData(1);
            m.Sls = doc.Add(new LoadCombinationComponent(), 0.0, 1.0);
            m.Sls.Params.Input[15].SetPersistentData("SLS");
            m.Sls.Params.Input[16].SetPersistentData(2);
            // 100 mm quads over 1000 x 2000 mm give 11 x 21 = 231 nodes.
            m.Mesh = doc.Add(new QuadMeshRhinoComponent(), m.Pane, 100.0);
            var restraints = doc.Add(new EdgeRestraintByTypeComponent(), null, new object[] { Edge(0, 0, 1000, 0), Edge(1000, 0, 1000, 2000), Edge(1000, 2000, 0, 2000), Edge(0, 2000, 0, 0) }, 1, 1.0);
            restraints.Wire(0, m.Mesh);
            // Input 2 (20 °C) is the no-season temperature that
            // ShearOverridesFollowTheReferenceTemperatures changes to 30 °C.
            m.Temps = doc.Add(new ReferenceTemperaturesComponent(), 5.0, 35.0, 20.0);
            m.Job = doc.Add(new GlassJobComponent(), "Test pane");
            var a = m.Analysis = doc.Add(new T());
            a.Wire(0, m.Mesh); a.Wire(1, standard); a.Wire(2, m.Strat); a.Wire(3, restraints);
            // Both combinations go to input 5, and input 7 is left empty.
            a.Wire(4, m.Wind); a.Wire(5, m.Uls); a.Wire(5, m.Sls); a.Wire(6, m.Job); a.Wire(8, m.Temps);
            // Solved once so the analysis holds its inputs before any click.
            doc.Solve();
            return m;
        }

        internal static Model Build(bool laminated = false) => Build<GlassAnalysisComponentV2>(laminated);

        /// <summary>Clicks "Run"; gives the message right after the click and waits for the end.</summary>
        internal static string Run(GH_Component a)
        {
            a.Click();
            // Read straight after the click, before the asynchronous run replaces the message.
            var first = a.Message;
            // Waits for either end state, so a failed run does not hang the test.
            a.WaitFor("Analysis Ready", "Analysis Failed");
            return first;
        }

        static GlassAnalysisOutput Results(Model m) => m.Analysis.Out<GlassAnalysisOutput>(1);
        static GlassAnalysisInput ModelData(Model m) => m.Analysis.Out<GlassAnalysisInput>(2);

        // Navier, first term, simply supported a x b = 1000 x 2000 mm, t = 10 mm, E = 70000 MPa, nu = 0.23:
        // D = E t^3 / 12(1 - nu^2) = 7e7 / 11.3652 = 6.15915e6 N mm; q = 1 kPa = 1e-3 N/mm2; 1/a^2 + 1/b^2 = 1.25e-6 mm^-2
        // w0 = 16 q / (pi^6 D (1/a^2 + 1/b^2)^2) = 0.016 / (961.389 * 6.15915e6 * 1.5625e-12) = 1.7293 mm (SLS, wind x 1.0)
        // sigma_x = t/2 * E/(1 - nu^2) * w0 * pi^2 (1/a^2 + nu/b^2) = 5 * 73909.4 * 1.7293 * 1.04371e-5 = 6.670 MPa; ULS x 1.5 = 10.005 MPa
        // f_g;d = k_mod f_g;k / gamma_M;A = 1 * 45 / 1.8 = 25 MPa (k_mod = 0.663 (3 s / 1 h)^(-1/16) = 1.03 -> 1); Wr = 10.005 / 25 = 0.4002
        // deflection limit 20 mm (default options): Wr = 1.7293 / 20 = 0.08647
        [Fact]
        public void RunGivesTheNavierPlateResults()
        {
            var m = Build();
            Assert.StartsWith("Analyzing Glass", Run(m.Analysis));
            Assert.Equal("Analysis Ready", m.Analysis.Message);
            Assert.Equal("200 - Analysis completed", m.Analysis.Out<string>(0));
            var uls = Results(m).StressesULS.Single().MaxWorkingRatioDetails;
            Assert.Equal(10.005, uls.MaxStress, 2);
            Assert.Equal(25, uls.Resistance, 3);
            Assert.Equal(0.4002, uls.Wr, 3);
            var sls = Results(m).DisplacementsSLS.Single().MaxWorkingRatioDetails;
            Assert.Equal(1.7293, sls.MaxDisplacement, 3);
            Assert.Equal(0.08647, sls.Wr, 4);
            // The results are in metres while the document is in mm: the centre (500, 1000) mm is
            // (0.5, 1) m.
            Assert.Equal(new Gp.Point3d(0.5, 1, 0), sls.Position); // the centre, in metres
            // the used mesh lies on the pane (document mm)
            var used = m.Analysis.Out<Mesh>(3);
            Assert.Equal(231, used.Vertices.Count);
            Assert.Equal(new Point3d(1000, 2000, 0), used.GetBoundingBox(true).Max);

            // ULS with its self weight: 2500 kg/m³ * 10 mm * 9806.65 mm/s² = 0.24517 kPa more: 10.005 * (1.5 + 0.24517) / 1.5 = 11.640 MPa
            m.Analysis.Wire(4, m.Doc.Add(new LoadSelfWeightComponent()));
            m.Uls.Set(0, 1.0);
            m.Doc.Solve();
            Run(m.Analysis);
            Assert.Equal(11.640, Results(m).StressesULS.Single().MaxWorkingRatioDetails.MaxStress, 2);
        }

        // A 1 kN point load on 190 x 190 mm at the centre: p = 1000 / 190^2 = 0.027701 N/mm2. Its outline (405..595, 905..1095)
        // is fitted to the 100 mm mesh lines, 200 x 200 mm: q = p * 40000 / 2e6 = 5.5402e-4 N/mm2 -> w0 = 1.7293 * 0.55402 = 0.9581 mm
        // (unfitted it would be 1000 N / 2e6 mm2 -> 0.8647 mm). A 150 mm square (425..575) is 25 mm off the lines (> 10% of 100 mm).
        [Theory]
        [InlineData(190.0, 0.9581, null)]
        [InlineData(150.0, 0, "Detected a load With an invalid Area")]
        public void PointLoadOutlineIsFittedToTheMesh(double size, double deflection, string? error)
        {
            var m = Build();
            var point = m.Doc.Add(new LoadConcentratedComponent(), m.Pane, new Point3d(500, 1000, 0), 1.0, 30.0, size, size);
            // Dropping the wind leaves the point load as the only load of both combinations.
            m.Analysis.Params.Input[4].RemoveAllSources();
            m.Analysis.Wire(4, point);
            // SLS point load x 1.0 and ULS x 1.5. The wind coefficients are set to 0 so no case
            // lacks its load.
            m.Sls.Set(1, 0.0); m.Sls.Set(6, 1.0);
            m.Uls.Set(1, 0.0); m.Uls.Set(6, 1.5);
            m.Doc.Solve();
            Run(m.Analysis);
            if (error != null)
                Assert.Equal(new[] { error }, m.Analysis.Errors());
            else
                Assert.Equal(deflection, Results(m).DisplacementsSLS.Single().MaxWorkingRatioDetails.MaxDisplacement, 3);
        }

        // Each load case of a combination needs its load: one (two for the wind cases: exterior and interior face).
        [Theory]
        [InlineData(0, 0.0, 1.0, 0, "There should be at least one load for load case: Wind Suction")]
        [InlineData(0, 0.5, 0.0, 0, null)]
        [InlineData(1, 0.5, 0.0, 0, "No more than two loads are allowed for load case: Wind Pressure")]
        [InlineData(0, 0.0, 0.0, 2, "Multiple loads are not allowed for load case: Point load 1")]
        public void EachLoadCaseNeedsItsLoads(int moreWinds, double interior, double suction, int pointLoads, string? error)
        {
            var m = Build();
            m.Wind.Set(1, interior);
            // Every extra wind also gets the interior value, so each one brings loads on both
            // faces.
            for (int i = 0; i < moreWinds; i++) m.Analysis.Wire(4, m.Doc.Add(new LoadWindComponent(), 1.0, interior));
            // The point loads sit at (500, 1000) and (500, 1500), both in the single point load
            // case.
            for (int i = 0; i < pointLoads; i++) m.Analysis.Wire(4, m.Doc.Add(new LoadConcentratedComponent(), m.Pane, new Point3d(500, 1000 + 500 * i, 0), 1.0, 30.0, 200.0, 200.0));
            m.Sls.Set(2, suction);
            // The point load coefficient is only set when point loads exist; otherwise that case
            // would have no load.
            m.Uls.Set(6, pointLoads > 0 ? 1.5 : 0.0);
            m.Doc.Solve();
            Run(m.Analysis);
            Assert.Equal(error == null ? new string[0] : new[] { error }, m.Analysis.Errors());
            // A stopped run clears the message instead of reporting "Analysis Ready".
            Assert.Equal(error == null ? "Analysis Ready" : "", m.Analysis.Message);
        }

        // The analysis gives each combination its limit state from the standard and the usage.
        [Theory]
        [InlineData(false, LimitStates.SERVICEABILITY_SLS_W)]
        [InlineData(true, LimitStates.SERVICEABILITY_SLS)]
        public void CombinationsGetTheirLimitStates(bool astm, LimitStates deflection)
        {
            var m = Build();
            if (astm)
            {
                m.Analysis.Params.Input[1].RemoveAllSources();
                m.Analysis.Wire(1, m.Doc.Add(new StandardASTM1300Component()));
                m.Doc.Solve();
            }
            Run(m.Analysis);
            Assert.Equal(new[] { LimitStates.ULTIMATE_ULS, deflection }, ModelData(m).Combinations.Select(c => c.LimitState).ToArray());
        }

        // Input checks before the request: one item per item input, sign-in, shear overrides one per interlayer (none here).
        [Theory]
        [InlineData(0, "Only one mesh is allowed as input.")]
        [InlineData(1, "Only one standard is allowed as input.")]
        [InlineData(2, "Only one stratigraphy is allowed as input.")]
        [InlineData(6, "Only one glass model reference is allowed as input.")]
        [InlineData(-1, "Not authenticated. Please use Auth Component to authenticate.")]
        [InlineData(14, "Invalid interlayer shear overrides size, there are 0 interlayers.")]
        public void InputChecksStopTheRun(int input, string? error)
        {
            var m = Build();
            if (input == -1) Host.SignOut();
            else if (input == 14) m.Uls.Set(14, 1.0);
            else m.Analysis.Wire(input, input switch
            {
                0 => m.Doc.Add(new QuadMeshRhinoComponent(), m.Pane, 200.0),
                1 => m.Doc.Add(new StandardEN16612Component()),
                2 => m.Doc.Add(new StratigraphyComponent(), m.Layer.Out(0).ToArray()),
                _ => m.Doc.Add(new GlassJobComponent(), "Other pane")
            });
            m.Doc.Solve();
            Run(m.Analysis);
            Assert.Equal(new[] { error }, m.Analysis.Errors());
            Assert.Equal("", m.Analysis.Message);
        }

        // PVB standard from the catalogue, wind 3 s, no season: G = 8 MPa at 20 °C and 1.5 MPa at 30 °C (its 3 s table).
        // The second run, after the no-season temperature changed, must not keep the first run's overrides in the combinations.
        [Fact]
        public void ShearOverridesFollowTheReferenceTemperatures()
        {
            var m = Build(laminated: true);
            Run(m.Analysis);
            // One override per interlayer, the same in both combinations: 8 MPa at 20 °C.
            Assert.Equal(new[] { 8.0, 8.0 }, ModelData(m).Combinations.Select(c => c.InterlayersShearModulesOverride.Single()).ToArray());
            m.Temps.Set(2, 30.0);
            m.Doc.Solve();
            Run(m.Analysis);
            Assert.Equal(new[] { 1.5, 1.5 }, ModelData(m).Combinations.Select(c => c.InterlayersShearModulesOverride.Single()).ToArray());
            var upstream = m.Uls.Out<GlassCombination>(0);
            // The upstream combination stays untouched: no overrides and its own limit state. So
            // the analysis works on copies that keep the upstream Guid.
            Assert.Equal((LimitStates.ServiceArea, 0), (upstream.LimitState, upstream.InterlayersShearModulesOverride.Length));
            Assert.Equal(upstream.Guid, Results(m).StressesULS.Single().Combination);
        }

        internal static void SetPlan(string json) => Assert.True(HttpClientFactory.PutAsync(Host.ApiUri, "api/test/plan-limits", json, true, true).Result.IsSuccessStatusCode);

        // The plan's limits against 2 combinations, 231 nodes, 231 x (1 layer + 1) = 462 volume nodes, 1 layer, 1 package.
        [Theory]
        [InlineData("MaxCombinationPerAnalysis", 1, "combinations has been exceeded, 2 greater than 1.")]
        [InlineData("MaxMeshNodes2D", 100, "surface mesh vertices has been exceeded, 231 greater than 100.")]
        [InlineData("MaxMeshNodes3D", 400, "volume mesh vertices has been exceeded, 462 greater than 400.")]
        [InlineData("MaxLayers", 0, "layers has been exceeded, 1 greater than 0.")]
        [InlineData("MaxPackages", 0, "packages has been exceeded, 1 greater than 0.")]
        public void PlanLimitsStopTheRun(string limit, int value, string error)
        {
            var m = Build();
            try
            {
                SetPlan($"{{\"{limit}\":{value}}}");
                m.Doc.SignIn(); // the analysis reads the plan again after a sign-in
                Run(m.Analysis);
                Assert.Equal(new[] { "Analysis limits. The maximum number of " + error }, m.Analysis.Errors());
            }
            finally { SetPlan("null"); }
        }

        // ULS (index 0), glass layer 0, centre node: w = 1.5 * -1.7293 = -2.594 mm (the pressure pushes along -Z, the mesh normal is +Z);
        // inside face sigma_x = +10.005 MPa (tension), sigma_y = t/2 E/(1 - nu^2) w pi^2 (1/b^2 + nu/a^2) = 369547 * 2.594 * 4.7374e-6 = 4.541 MPa,
        // sigma_id = sqrt(sx^2 - sx sy + sy^2) = 8.677 MPa; the outside face has the opposite signs.
        [Fact]
        public void ResultExtractorGivesNodalResultsPerCombinationLayerFaceAndComponent()
        {
            var m = Build();
            Run(m.Analysis);
            // Inputs 2 to 5 are the combination index (0), the layer (0), the face (1) and the
            // component (1). The numbers show face 1 as the inside face, face 0 as the outside
            // one, and components 0, 1, 2 as sigma_id, sigma_x, sigma_y.
            var re = m.Doc.Add(new ResultExtractorComponent(), null, null, 0, 0, 1, 1);
            // Output 1 of the analysis carries the results.
            re.Wire(0, m.Analysis, 1); re.Wire(1, m.Mesh);
            m.Doc.Solve();
            Assert.Equal(-2.594, re.Out(0).Cast<Vector3d>().Min(v => v.Z), 3);
            Assert.Equal(231, re.Out(1).Count);
            Assert.Equal(10.005, re.Out(1).Cast<double>().Max(), 2);
            // On the outside face (0) sigma_x is compressive, so the test checks its minimum; on
            // the inside face it checks the maximum.
            foreach (var (face, component, extreme) in new[] { (0, 1, -10.005), (1, 2, 4.541), (1, 0, 8.677) })
            {
                re.Set(4, face); re.Set(5, component);
                m.Doc.Solve();
                Assert.Equal(extreme, face == 0 ? re.Out(1).Cast<double>().Min() : re.Out(1).Cast<double>().Max(), 2);
            }
            re.Set(2, 1); // SLS: w = -1.7293 mm
            m.Doc.Solve();
            Assert.Equal(-1.7293, re.Out(0).Cast<Vector3d>().Min(v => v.Z), 3);
            // With two combinations the valid indices are 0 and 1.
            re.Set(2, 2); // past the last combination
            m.Doc.Solve();
            Assert.Equal(new[] { "Combination index is greater than combinations in results" }, re.Errors());
        }

        // Max working ratios per combination, by name, as worked out in RunGivesTheNavierPlateResults.
        [Fact]
        public void ChecksExtractorGivesTheWorkingRatios()
        {
            var m = Build();
            Run(m.Analysis);
            var ce = m.Doc.Add(new ResultCheckExtractorComponent());
            // Inputs are results, stratigraphy, then both combinations on input 2.
            ce.Wire(0, m.Analysis, 1); ce.Wire(1, m.Strat); ce.Wire(2, m.Uls); ce.Wire(2, m.Sls);
            m.Doc.Solve();
            var d = ce.Out<DisplacementResult>(0);
            Assert.Equal(("SLS", 0, 0, 20f), (d.ComboName, d.PackageIndex, d.PaneIndex, d.AllowableDisplacement));
            Assert.Equal(1.7293, d.MaxDisplacement, 3);
            Assert.Equal(0.08647, ce.Out<double>(1), 4);
            var s = ce.Out<StressesResult>(2);
            Assert.Equal(("ULS", 0, 0, 25f), (s.ComboName, s.PackageIndex, s.PaneIndex, s.Resistance));
            Assert.Equal(10.005, s.MaxStress, 2);
            Assert.Equal(0.4002, ce.Out<double>(3), 3);
            // With only ULS wired, the SLS results find no combination to match.
            ce.Params.Input[2].RemoveAllSources(); ce.Wire(2, m.Uls); // the SLS results have no combination
            m.Doc.Solve();
            Assert.Equal(new[] { "Combination not found" }, ce.Errors());
        }

        [Theory]
        [InlineData(new object[] { true, true }, null, null, 0, true, null)]
        [InlineData(new object[] { true, false }, null, null, 0, false, "Item 1 is false")]
        [InlineData(null, new object[] { 1.0, 2.0 }, new object[] { 1.0, 2.0 }, 0, true, null)]
        [InlineData(null, new object[] { 1.0 }, new object[] { 1.0 }, 1, false, "Items 0 fail test")]
        [InlineData(null, new object[] { 1.0 }, new object[] { 1.000001 }, 2, true, null)]
        [InlineData(null, new object[] { 1 }, new object[] { 1 }, 2, false, "Items 0 are not numbers")]
        [InlineData(null, new object[] { 3.0 }, new object[] { 2.0 }, 3, true, null)]
        [InlineData(null, new object[] { 2.0 }, new object[] { 2.0 }, 4, true, null)]
        [InlineData(null, new object[] { 2.0 }, new object[] { 2.0 }, 5, false, "Items 0 fail test")]
        [InlineData(null, new object[] { 2.0 }, new object[] { 3.0 }, 6, true, null)]
        [InlineData(null, new object[] { "a" }, new object[] { "b" }, 3, false, "Items 0 fail test")]
        [InlineData(null, new object[] { 1.0, 2.0 }, new object[] { 1.0 }, 0, false, "Different number of values")]
        [InlineData(null, new object[] { 1.0 }, new object[] { "1" }, 0, false, "Items 0 are not of the same Type: A is Double while B is String")]
        [InlineData(null, new object[] { 1.0 }, null, 0, false, "Missing B values")]
        public void TestAssertComparesValues(object[]? tf, object[]? a, object[]? b, int compare, bool pass, string? message)
        {
            var doc = Host.NewDocument();
            var t = doc.Add(new TestAssertComponent(), tf, a, b, compare);
            doc.Solve();
            Assert.Equal(pass, t.Out<bool>(0));
            Assert.Equal(pass ? "Test passed" : "Test failed", t.Message);
            Assert.Equal(message == null ? new string[0] : new[] { message }, t.Errors().Concat(t.Warnings()));
        }

        [Fact]
        public void UpgradesKeepTheWires()
        {
            var m = Build<GlassAnalysisComponentV1_OBSOLETE>();
            var v1 = m.Analysis;
            var re = m.Doc.Add(new ResultExtractorComponent());
            re.Wire(0, v1, 1); re.Wire(1, m.Mesh);
            // The wires are taken before the upgrade, to compare against v2's inputs.
            var sources = v1.Params.Input.Select(p => p.Sources.ToList()).ToList();
            var upgrade = new GlassAnalysisComponentUpgrade();
            Assert.Equal((v1.ComponentGuid, new GlassAnalysisComponentV2().ComponentGuid), (upgrade.UpgradeFrom, upgrade.UpgradeTo));
            var v2 = (GlassAnalysisComponentV2)upgrade.Upgrade(v1, m.Doc);
            Assert.Contains(v2, m.Doc.Objects);
            Assert.DoesNotContain(v1, m.Doc.Objects);
            Assert.Equal(sources, v2.Params.Input.Select(p => p.Sources.ToList()).ToList());
            // The downstream wire now leaves v2's output 1, not v1's.
            Assert.Same(v2.Params.Output[1], re.Params.Input[0].Sources.Single());
            m.Doc.Solve();
            Run(v2);
            Assert.Equal(231, re.Out(1).Count);

            Host.SignOut();
            var auth = m.Doc.Add(new AuthComponentV1_OBSOLETE(), Host.Email, Host.Password);
            var shown = m.Doc.Add(new TestAssertComponent());
            // Wiring the auth output into Test Assert input 1 exposes its message as data.
            shown.Wire(1, auth);
            var authUpgrade = new AuthComponentUpgrade();
            Assert.Equal((auth.ComponentGuid, new AuthComponentV2().ComponentGuid), (authUpgrade.UpgradeFrom, authUpgrade.UpgradeTo));
            var auth2 = (AuthComponentV2)authUpgrade.Upgrade(auth, m.Doc);
            Assert.Same(auth2.Params.Output[0], shown.Params.Input[1].Sources.Single());
            m.Doc.Solve();
            auth2.Click(); // with the email and password moved over
            m.Doc.WaitIdle(30000, 300);
            Assert.Equal("Authenticated (ACCOUNT), organization: Studio Vetro", shown.Params.Input[1].VolatileData.Single());
        }

        sealed class Lift : SpaceMorph
        {
            /// <summary>
            /// Moves every point 50 mm along Z, the same as the translation used below.
            /// </summary>
            public override Point3d MorphPoint(Point3d p) => p + new Vector3d(0, 0, 50);
        }

        // A restraint of the pane's first edge node, moved 50 mm up by a transform and by a morph: its node and its axes' origin move,
        // the original stays; a duplicate is a copy; its preview box is at its origin.
        [Fact]
        public void RestraintGooDuplicatesTransformsMorphsAndPreviews()
        {
            var doc = Host.NewDocument();
            doc.SignIn(); // the quad mesh needs the plan
            var mesh = doc.Add(new QuadMeshRhinoComponent(), Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 2000, 0), new Point3d(0, 2000, 0), 0.01), 100.0);
            var edge = doc.Add(new EdgeRestraintByTypeComponent(), null, Edge(0, 0, 1000, 0), 1, 1.0);
            edge.Wire(0, mesh);
            doc.Solve();
            var r = edge.Out<GH_Restraint>(0);
            var at = ((NodeRestrain)r.Value).Point.Position;
            foreach (var moved in new[] { (GH_Restraint)r.Transform(Transform.Translation(0, 0, 50)), (GH_Restraint)r.Morph(new Lift()) })
            {
                Assert.Equal(new Gp.Point3d(at.X, at.Y, 50), moved.Value.CoordinateSystem.Origin);
                Assert.Equal(new Gp.Point3d(at.X, at.Y, 50), ((NodeRestrain)moved.Value).Point.Position);
                Assert.Equal(r.Value.Restrains.Count, moved.Value.Restrains.Count);
            }
            // Changing the copy's origin leaves the original's, so DuplicateGeometry copies the
            // restraint value and does not share it.
            var copy = (GH_Restraint)r.DuplicateGeometry();
            copy.Value.CoordinateSystem.Origin = new Gp.Point3d(9, 9, 9);
            Assert.Equal(at, r.Value.CoordinateSystem.Origin);
            // The preview box is centred on the restrained node.
            Assert.Equal(new Point3d(at.X, at.Y, at.Z), r.ClippingBox.Center);
        }

        // Casts as written: from a folder reference or its goo, not from text or a Guid; to a folder reference only.
        [Fact]
        public void FolderReferenceGooCasts()
        {
            var folder = new OrganizationFolderReference(Guid.NewGuid(), "Projects");
            var goo = new GH_OrganizationFolderReference();
            // Text and a bare Guid are both refused, and an empty goo is not valid.
            Assert.False(goo.CastFrom("Projects") || goo.CastFrom(folder.FolderId) || goo.IsValid);
            Assert.True(goo.CastFrom(folder));
            var copy = new GH_OrganizationFolderReference();
            Assert.True(copy.CastFrom(goo));
            OrganizationFolderReference target = null;
            string text = null;
            Assert.True(copy.CastTo(ref target) && !copy.CastTo(ref text));
            // CastTo hands back the same instance.
            Assert.Same(folder, target);
            var duplicate = (GH_OrganizationFolderReference)goo.Duplicate();
            Assert.Equal(folder, duplicate.Value);
            // Duplicate gives an equal folder reference that is a separate object.
            Assert.NotSame(folder, duplicate.Value);
        }
    }
}
