/*
 * Builds a quad mesh from a Brep inside a Grasshopper component. SolveInstance checks
 * authentication, unit-converted sizes and subscription plan limits, then cuts the surface in
 * stages and quad-remeshes the cut Brep. The stages are round holes around projected points,
 * strips along internal curves, then planar or lofted walls through internal points. Plan limits
 * live in _plansLimits; GetLimits refreshes them through a callback registered while the component
 * is in a document, and Write and Read persist them as JSON. BrepMainDirections supplies the local
 * frame that places the point cuts, and ToWorldSpace maps points from that frame back to world
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Geometry;

using GlassHopper.Helpers;
using GlassHopper.Extensions;
using GlassHopper.Resources;
using GlassHopper.Definitions.Apps;

using Newtonsoft.Json;


namespace GlassHopper.Components
{
    public class QuadMeshRhinoComponent : GH_Component
    {
        /// <summary>
        /// Limits last read from AuthComponentBase or restored by Read; null until one of those
        /// runs, and CheckAreLimitsMet fails while it is null.
        /// </summary>
        private PlanLimitsDto _plansLimits;

        /// <summary>
        /// Holds the exact delegate passed to RegisterCallback so that RemovedFromDocument can hand
        /// the same instance to UnregisterCallback; a newly created lambda would be a different
        /// delegate.
        /// </summary>
        private AuthComponentBase.OnAuthCallback _getLimitsCallback;

        /// <summary>
        /// The subcategory comes from the loader's name table indexed by the MESH key.
        /// </summary>
        public QuadMeshRhinoComponent(): base("Quad Mesh with Rhino", "QMR", "Create a quad mesh from surface with given holes, points and edges", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.MESH]) { }
        
        public override void AddedToDocument(GH_Document document)
        {
            // GetLimits contains no await, so its whole body runs synchronously inside the
            // callback and the returned Task is discarded.
            _getLimitsCallback = () =>
            {
                GetLimits();
            };
            AuthComponentBase.RegisterCallback(_getLimitsCallback);
            // Called after registration, so this component's callback is already in the set being
            // invoked.
            AuthComponentBase.InvokeCallbacks();
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            AuthComponentBase.UnregisterCallback(_getLimitsCallback);
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// Copies limits only while authenticated. It expires the solution only when limits arrive
        /// for the first time or when MaxBoundingBoxArea or MaxHoles changed, so repeated callbacks
        /// with the same values do not trigger a new solve; other DTO fields are not compared. Any
        /// exception becomes an error message on the component.
        /// </summary>
        private async Task GetLimits()
        {
            try
            {
                if (AuthComponentBase.IsAuthenticated())
                {
                    PlanLimitsDto priorPlanLimits = _plansLimits;
                    this._plansLimits = AuthComponentBase.GetPlansLimits();
                    if (priorPlanLimits == null || priorPlanLimits.MaxBoundingBoxArea != _plansLimits.MaxBoundingBoxArea || priorPlanLimits.MaxHoles != _plansLimits.MaxHoles)
                        this.ExpireSolution(true); //recompute
                }
            }
            catch(Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Input order fixes the indices 0 to 5 read in SolveInstance. FaceSize defaults to 100
        /// document units, and the four lists are optional, so empty lists are valid. Hole points
        /// and radii are paired by index.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface", "S", "Main surface", GH_ParamAccess.item);
            pManager.AddNumberParameter("FaceSize", "FS", "Target edge size for the average mesh quad.", GH_ParamAccess.item, 100.0);
            int paramIndex = pManager.AddPointParameter("Holes points", "HP", "Central point for holes. The closest point to surface is taken.", GH_ParamAccess.list);
            pManager[paramIndex].Optional = true;
            paramIndex = pManager.AddNumberParameter("Holes radii", "HR", "Radii of the holes", GH_ParamAccess.list);
            pManager[paramIndex].Optional = true;
            paramIndex = pManager.AddPointParameter("Internal points", "IP", "Guaratee a mesh node at the given points.", GH_ParamAccess.list);
            pManager[paramIndex].Optional = true;
            paramIndex = pManager.AddCurveParameter("Internal edges", "IE", "Guaratee mesh edges following given curves.", GH_ParamAccess.list);
            pManager[paramIndex].Optional = true;
        }

        /// <summary>
        /// Output 0 is the remeshed surface; output 1 is the cut Brep handed to the remesher, not
        /// the input surface.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Quad mesh", "Q", "Quadrangular mesh", GH_ParamAccess.item);
            pManager.AddBrepParameter("Brep", "B", "Brep from which the mesh is generated", GH_ParamAccess.item);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure adds an error and returns false. An
        /// auth method of GALREREN skips every check; otherwise missing limits fail, then area is
        /// checked, then hole count. A null MaxBoundingBoxArea or MaxHoles means that limit is not
        /// checked. For example, with MaxHoles 4, a surface with 2 inner loops plus 3 hole points
        /// gives holesCount 5 and fails.
        /// </summary>
        private bool CheckAreLimitsMet(int holesCount, double glassArea)
        {
            if (AuthComponentBase.GetAuthMethod() == AuthComponentBase.AuthMethods.GALREREN)
            {
                return true;
            }

            String errorPrefix = "Analysis limits.";

            if (_plansLimits == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect subscription plan limits. Try to relog to your account.");
                return false;
            }
            // glassArea is in mm²; for example, 2,500,000 against a limit of 2,000,000 fails, and
            // the message shows the area rounded to one decimal.
            if (_plansLimits.MaxBoundingBoxArea != null && glassArea > _plansLimits.MaxBoundingBoxArea)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{errorPrefix} The maximum area has been exceeded, {Math.Round(glassArea, 1)} [mm²] greater than {_plansLimits.MaxBoundingBoxArea} [mm²].");
                return false;
            }
            if (_plansLimits.MaxHoles != null && holesCount > _plansLimits.MaxHoles)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{errorPrefix} The maximum number of holes has been exceeded, {holesCount} greater than {_plansLimits.MaxHoles}.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Steps run in order, and each validation failure adds an error and returns without
        /// setting outputs: auth, surface, unit checks, then plan limits. After that come the hole,
        /// edge and point cuts, each feeding newBrep to the next, and finally the remesh.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!AuthComponentBase.IsAuthenticated())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not authenticated. Please use Auth Component to authenticate.");
                return;
            }

            Brep srf = new Rhino.Geometry.Brep();
            double faceLength = 100;
            List<Point3d> centralPoints = new List<Point3d>();
            List<double> holesRadii = new List<double>();
            List<Point3d> internalPoints = new List<Point3d>();
            List<Curve> internalEdges = new List<Curve>();



            if (!DA.GetData(0, ref srf))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Missing surface.");
                return;
            }
            // The local defaults only matter when GetData sets nothing; unconnected optional lists
            // stay empty.
            DA.GetData(1, ref faceLength);

            DA.GetDataList(2, centralPoints);
            DA.GetDataList(3, holesRadii);
            DA.GetDataList(4, internalPoints);
            DA.GetDataList(5, internalEdges);

            //check inputs
            double minLength = 50;
            // Sizes arrive in document units but the minimums are in millimetres. In a centimetre
            // document, FaceSize 10 becomes 100 mm and passes, while 4 becomes 40 mm and fails the
            // 50 mm minimum.
            double faceLengthMm = Galreren.Utilities.Units.UnitsConvert.Convert(faceLength, UnitsComponent.CurrentDocumentLength(), Galreren.Utilities.Units.UnitsConvert.LengthUnits.mm, 1);
            if (faceLengthMm < minLength)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong face size, {faceLengthMm} [mm] less than minor value {minLength} [mm]");
                return;
            }

            // Each hole point needs exactly one radius, matched by index in the cutting loop
            // below.
            if (centralPoints.Count != holesRadii.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong holes sizes, {centralPoints.Count} hole points and {holesRadii.Count} hole radii");
                return;
            }
            double minLengthHole = 1;
            for (int i = 0; i < holesRadii.Count; i++)
            {
                double holeRadiusMm = Galreren.Utilities.Units.UnitsConvert.Convert(holesRadii[i], UnitsComponent.CurrentDocumentLength(), Galreren.Utilities.Units.UnitsConvert.LengthUnits.mm, 1);
                if (holeRadiusMm < minLengthHole)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong radius size for hole {i}, {holeRadiusMm} [mm] less than minor value {minLengthHole} [mm]");
                    return;
                }
            }

            // Check plan limits

            double factorToMM2 = Galreren.Utilities.Units.UnitsConvert.Convert(1, UnitsComponent.CurrentDocumentLength(), Galreren.Utilities.Units.UnitsConvert.LengthUnits.mm, 2);
            // factorToMM2 comes from converting 1 with last argument 2, giving an area factor, so
            // area is the input surface area in mm²; for example, 2 m² in a metre document becomes
            // 2,000,000.
            double area = srf.GetArea() * factorToMM2;

            // Inner loops are holes already present in the input, and they count toward the plan's
            // hole limit together with the requested holes.
            int holesCount = 0;
            foreach(var loop in srf.Loops)
            { if (loop.LoopType == BrepLoopType.Inner) ++holesCount; }

            
            if (!CheckAreLimitsMet(centralPoints.Count + holesCount, area))
                return;

            // The target count is area over face size squared, both in document units; for
            // example, area 1,000,000 and faceLength 100 give 100 quads. The cast truncates, so a
            // surface smaller than one face gives 0.
            int quadCount = (int)(srf.GetArea() / (faceLength * faceLength));
            // newBrep starts as the input and is replaced after each cut, while srf stays the
            // uncut reference for the frame and for the final vertex snap.
            Brep newBrep = srf;



            // Collects the lofted strips built from internal edges, which are used as cutters
            // later.
            List<Brep> holesOtherCut = new List<Brep>();
            double onCentre = Galreren.Utilities.Units.UnitsConvert.Convert(0.1, Galreren.Utilities.Units.UnitsConvert.LengthUnits.mm, UnitsComponent.CurrentDocumentLength()); // 0.1 mm, below the least radius


            // For each hole, newBrep is split with a larger sphere of radius r + 2·faceLength to
            // isolate a region around the hole. Only the piece touching the centre is then split
            // with the hole sphere of radius r, the disc touching the centre is dropped, and the
            // rest is rejoined. For example, r 10 and faceLength 100 give spheres of radius 10 and
            // 210.
            for (int i = 0; i < centralPoints.Count; i++)
            {
                // Projects the centre onto the input surface so that both spheres are centred on
                // it; the list entry is overwritten with the projected point.
                centralPoints[i] = srf.ClosestPoint(centralPoints[i]);
                Brep cb = Brep.CreateBaseballSphere(centralPoints[i], holesRadii[i], 0.001);
                Brep cb1 = Brep.CreateBaseballSphere(centralPoints[i], holesRadii[i] + faceLength * 2, 0.001);

                List<Brep> cutWithoutHole = new List<Brep>();

                Brep[] tmpSplit = newBrep.Split(cb1, 0.001).DefaultIfEmpty(newBrep).ToArray(); // no split: the whole brep lies inside cb1


                for (int j = 0; j < tmpSplit.Length; j++)
                {
                    // A piece whose closest point lies within onCentre of the centre contains the
                    // hole region; every other piece is kept whole.
                    Point3d cp = tmpSplit[j].ClosestPoint(centralPoints[i]);
                    if (cp.DistanceTo(centralPoints[i]) < onCentre)
                    {
                        Brep[] tmpSplit2 = tmpSplit[j].Split(cb, 0.001);
                        List<Brep> tmpSplit2L = new List<Brep>();
                        for (int k = 0; k < tmpSplit2.Length; k++)
                        {
                            cp = tmpSplit2[k].ClosestPoint(centralPoints[i]);
                            // Pieces still touching the centre form the disc inside the hole
                            // sphere and are left out, which opens the hole.
                            if (cp.DistanceTo(centralPoints[i]) >= onCentre)
                            {
                                tmpSplit2L.Add(tmpSplit2[k]);
                            }
                        }
                        cutWithoutHole.AddRange(tmpSplit2L);
                    }
                    else {
                        cutWithoutHole.Add(tmpSplit[j]);
                    }
                }


                // Rejoins with tolerance 0.1; if more than one Brep results, the warning is added
                // and only the first is kept.
                Brep[] jT= Brep.JoinBreps(cutWithoutHole, 0.1);
                if (jT.Length > 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Strange split during holes computation");
                }
                newBrep = jT[0];
            }

            // Each internal curve becomes a strip crossing the surface. The normal at the point of
            // newBrep closest to the curve midpoint gives the offset direction, and two copies
            // shifted 100 units each way along it are lofted.
            for (int i = 0; i < internalEdges.Count; i++)
            {
                Point3d tmpSplitP;
                Vector3d dir;
                // Only the normal dir is used afterwards; tmpSplitP is not read again.
                newBrep.ClosestPoint(internalEdges[i].PointAtMidCompat(), out tmpSplitP, out _, out _, out _,-1, out dir);

                var curves = new Curve[]
                {
                    internalEdges[i].DuplicateCurve(),
                    internalEdges[i].DuplicateCurve()
                };

                curves[0].Translate(dir*100);
                curves[1].Translate(dir * -100);
                // The loft may return several Breps, and all of them are added as cutters.
                holesOtherCut.AddRange(Brep.CreateFromLoft(curves, Point3d.Unset, Point3d.Unset, LoftType.Normal, false));
            }


            //cut
            if(holesOtherCut.Count > 0)
            {
                // All strips split newBrep in one call. An empty split result keeps newBrep
                // unchanged, and as with holes, only the first joined Brep is kept.
                Brep[] jT = Brep.JoinBreps(newBrep.Split(holesOtherCut, 0.001).DefaultIfEmpty(newBrep), 0.1);
                if (jT.Length > 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Strange split during areas computation");
                }
                newBrep = jT[0];
            }


            // The frame comes from the input surface, not the cut one, so point cuts are placed
            // relative to the original shape.
            BrepMainDirections(srf, out Point3d plOrigin, out Vector3d dirX, out Vector3d dirY, out Vector3d dirZ);

            var srbb = srf.GetBoundingBox(true);

            // A cutter reaching the diagonal length in each direction from a point inside the
            // bounding box spans the whole surface.
            double size = srbb.Diagonal.Length;
            {
                // wfp's X and Y axes follow the main directions, and internal points are expressed
                // in it so the cuts below run along those directions.
                Plane wfp = SdkHelper.CreateFromPointsCompat(plOrigin, plOrigin + dirX, plOrigin + dirY);
                List<Point3d> pt = new List<Point3d>();
                for (int i = 0; i < internalPoints.Count; i++)
                {
                    Point3d temp;
                    wfp.RemapToPlaneSpace(internalPoints[i], out temp);
                    pt.Add(temp);
                }
                List<Brep> hol = new List<Brep>();
                // The first pass works along local X. Points sorted by X are grouped while each
                // next gap is under half a face; for example, X values 0, 30 and 200 with
                // faceLength 100 group as {0, 30} and {200}. A lone point gets a plane at its X,
                // and a group gets one lofted wall through all its points.
                pt.Sort((a, b) => a.X.CompareTo(b.X));
                for (int i = 0; i < pt.Count; i++)
                {
                    int cnt = 0;
                    // cnt counts how many following points join the current group, and i += cnt
                    // below skips past them.
                    while (i + cnt + 1 < pt.Count && pt[i + cnt + 1].X - pt[i + cnt].X < faceLength * 0.5)
                    {
                        cnt++;
                    }
                    if (cnt == 0)
                    {
                        // Corners at ±size in local Y and Z make a rectangle of constant X through
                        // the point.
                        Point3d cp1 = new Point3d(pt[i].X, pt[i].Y - size, pt[i].Z - size);
                        Point3d cp2 = new Point3d(pt[i].X, pt[i].Y - size, pt[i].Z + size);
                        Point3d cp3 = new Point3d(pt[i].X, pt[i].Y + size, pt[i].Z + size);
                        Point3d cp4 = new Point3d(pt[i].X, pt[i].Y + size, pt[i].Z - size);
                        hol.Add(Brep.CreateFromCornerPoints(ToWorldSpace(wfp, cp1), ToWorldSpace(wfp, cp2), ToWorldSpace(wfp, cp3), ToWorldSpace(wfp, cp4), 0.001));
                    }
                    else
                    {
                        List<Point3d> d1 = new List<Point3d>();
                        List<Point3d> d2 = new List<Point3d>();
                        List<Point3d> d3 = new List<Point3d>();

                        for (int j = i; j <= i + cnt; j++)
                        {
                            d3.Add(pt[j]);
                        }
                        // Group points are ordered by Y. The polyline reaches size beyond the
                        // first and last point and passes through each point's X, at Z −size for
                        // d1 and +size for d2, so the loft is a wall bending through every point
                        // of the group.
                        d3.Sort((a, b) => a.Y.CompareTo(b.Y));
                        d1.Add(ToWorldSpace(wfp, (d3[0] + new Point3d(0, -size, -size))));
                        d2.Add(ToWorldSpace(wfp, (d3[0] + new Point3d(0, -size, size))));
                        foreach (var p in d3)
                        {
                            d1.Add(ToWorldSpace(wfp, (p + new Point3d(0, 0, -size))));
                            d2.Add(ToWorldSpace(wfp, (p + new Point3d(0, 0, size))));
                        }
                        d1.Add(ToWorldSpace(wfp, (d3[d3.Count - 1] + new Point3d(0, size, -size))));
                        d2.Add(ToWorldSpace(wfp, (d3[d3.Count - 1] + new Point3d(0, size, size))));


                        var curves = new Curve[]
                        {
                            new PolylineCurve(d1),
                            new PolylineCurve(d2)
                        };
                        hol.AddRange(Brep.CreateFromLoft(curves, Point3d.Unset, Point3d.Unset, LoftType.Normal, false));
                    }

                    i += cnt;
                }

                // The second pass repeats the grouping along local Y, giving cuts across local X,
                // so each internal point lies on one cut from each pass.
                pt.Sort((a, b) => a.Y.CompareTo(b.Y));
                for (int i = 0; i < pt.Count; i++)
                {
                    int cnt = 0;
                    while (i + cnt + 1 < pt.Count && pt[i + cnt + 1].Y - pt[i + cnt].Y < faceLength * 0.5)
                    {
                        cnt++;
                    }
                    if (cnt == 0)
                    {
                        Point3d cp1 = new Point3d(pt[i].X - size, pt[i].Y, pt[i].Z - size);
                        Point3d cp2 = new Point3d(pt[i].X - size, pt[i].Y, pt[i].Z + size);
                        Point3d cp3 = new Point3d(pt[i].X + size, pt[i].Y, pt[i].Z + size);
                        Point3d cp4 = new Point3d(pt[i].X + size, pt[i].Y, pt[i].Z - size);
                        hol.Add(Brep.CreateFromCornerPoints(ToWorldSpace(wfp, cp1), ToWorldSpace(wfp, cp2), ToWorldSpace(wfp, cp3), ToWorldSpace(wfp, cp4), 0.001));
                    }
                    else
                    {
                        List<Point3d> d1 = new List<Point3d>();
                        List<Point3d> d2 = new List<Point3d>();
                        List<Point3d> d3 = new List<Point3d>();

                        for (int j = i; j <= i + cnt; j++)
                        {
                            d3.Add(pt[j]);
                        }
                        d3.Sort((a, b) => a.X.CompareTo(b.X));
                        d1.Add(ToWorldSpace(wfp, (d3[0] + new Point3d(-size, 0, -size))));
                        d2.Add(ToWorldSpace(wfp, (d3[0] + new Point3d(-size, 0, size))));
                        foreach (var p in d3)
                        {
                            d1.Add(ToWorldSpace(wfp, (p + new Point3d(0, 0, -size))));
                            d2.Add(ToWorldSpace(wfp, (p + new Point3d(0, 0, size))));
                        }
                        d1.Add(ToWorldSpace(wfp, (d3[d3.Count - 1] + new Point3d(size, 0, -size))));
                        d2.Add(ToWorldSpace(wfp, (d3[d3.Count - 1] + new Point3d(size, 0, size))));


                        var curves = new Curve[]
                        {
                            new PolylineCurve(d1),
                            new PolylineCurve(d2)
                        };
                        hol.AddRange(Brep.CreateFromLoft(curves, Point3d.Unset, Point3d.Unset, LoftType.Normal, false));
                    }

                    i += cnt;
                }
                if (hol.Count > 0)
                {
                    // Uses the Split overload taking dirZ and true. As before, an empty result
                    // keeps newBrep, and only the first joined Brep is kept.
                    Brep[] jT = Brep.JoinBreps(newBrep.Split(hol, dirZ, true, 0.001).DefaultIfEmpty(newBrep), 0.1);
                    if (jT.Length > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Strange split during points computation");
                    }
                    newBrep = jT[0];
                }
            }

            try
            {
                // TargetEdgeLength and TargetQuadCount both derive from the face size in document
                // units.
                QuadRemeshParameters p = new QuadRemeshParameters()
                {
                    TargetEdgeLength = faceLength,
                    TargetQuadCount = quadCount,
                    DetectHardEdges = true,
                    PreserveMeshArrayEdgesMode = 2
                };
                Mesh quadMesh = Mesh.QuadRemeshBrep(newBrep, p);
                // Moves every vertex to its nearest point on the uncut input surface srf, so the
                // output vertices lie on the original geometry.
                for (int i = 0; i < quadMesh.Vertices.Count; i++)
                {

                    quadMesh.Vertices.SetVertex(i, srf.ClosestPoint(quadMesh.Vertices[i]));
                }
                // Triangles left by the remesher are counted and reported as a warning; the mesh
                // is still output.
                int triCount = quadMesh.Faces.Count(f => f.IsTriangle);
                if(triCount > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"There are {triCount} triangles in the mesh.");
                }
                DA.SetData(0, quadMesh);
                DA.SetData(1, newBrep);
            }
            catch (Exception e)
            {
                // Any exception from the remesh or the vertex snapping leaves both outputs unset
                // and adds these two errors.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "An error occurring while generating the mesh. Be sure to pass a valid surface to the component.");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Execution error: '{e.Message}'");
            }

        }

        /// <summary>
        /// The origin is the point of the Brep nearest its bounding-box centre, and dirZ is the
        /// normal there. dirX and dirY are in-plane directions chosen so that as many edge chords
        /// as possible align with one of them. With fewer than two 3D edge curves, the plane's own
        /// axes are returned instead.
        /// </summary>
        private static void BrepMainDirections(Brep brep, out Point3d origin, out Vector3d dirX, out Vector3d dirY, out Vector3d dirZ)
        {
            // set origin and dirZ
            //Source: https://discourse.mcneel.com/t/help-porting-code-to-old-rhinocommon/152367/5
            brep.ClosestPoint(brep.ClosestPoint(brep.GetBoundingBox(true).Center), out origin, out _, out _, out _, -1, out dirZ);

            // plane is defined by origin and normal
            Plane plane = SdkHelper.CreateFromNormalCompat(origin, dirZ);

            if (brep.Curves3D.Count < 2)
            {
                // fallback
                dirX = plane.XAxis;
                dirY = plane.YAxis;
                return;
            }

            // identify directions on the domain boundary
            List<Vector3d> bdryDirs = new List<Vector3d>();
            List<Vector3d> searchBackup = new List<Vector3d>();

            for (int i = 0; i < brep.Curves3D.Count; i++)
            {
                // Each edge curve is reduced to its start-to-end chord, projected onto the tangent
                // plane at origin and unitized.
                Vector3d tmpVector = new Vector3d(brep.Curves3D[i].PointAtEnd - brep.Curves3D[i].PointAtStart);
                Vector3d closestVector = new Vector3d(plane.ClosestPoint(origin + tmpVector) - origin);
                closestVector.Unitize();
                bdryDirs.Add(closestVector);
            }

            // search maximum area with (approx) constrained direction
            Vector3d dirNow = bdryDirs[0];
            // dirNow starts on the first chord, and dirAlt is perpendicular to it within the
            // plane.
            Vector3d dirAlt = Vector3d.CrossProduct(dirZ, dirNow);

            // Runs at most 10 passes. Each pass assigns every direction to the axis it aligns with
            // more by absolute dot product, so opposite chords count alike; bdryDirs holds the
            // dirNow group and searchBackup the dirAlt group. isComplete stays true only when no
            // direction changed group, and that ends the loop.
            for (int itr = 10; itr > 0; itr--)
            {
                bool isComplete = true;

                // count
                List<Vector3d> bdryDirsNow = new List<Vector3d>();
                List<Vector3d> bdryDirsAlt = new List<Vector3d>();
                for (int i = 0; i < bdryDirs.Count; i++)
                {
                    if (Math.Abs(dirNow * bdryDirs[i]) < Math.Abs(dirAlt * bdryDirs[i]))
                    {
                        isComplete = false;
                        bdryDirsAlt.Add(bdryDirs[i]);
                    }
                    else
                    {
                        bdryDirsNow.Add(bdryDirs[i]);
                    }
                }
                for (int i = 0; i < searchBackup.Count; i++)
                {
                    if (Math.Abs(dirAlt * searchBackup[i]) < Math.Abs(dirNow * searchBackup[i]))
                    {
                        isComplete = false;
                        bdryDirsNow.Add(searchBackup[i]);
                    }
                    else
                    {
                        bdryDirsAlt.Add(searchBackup[i]);
                    }
                }
                bdryDirs = bdryDirsNow;
                searchBackup = bdryDirsAlt;

                // optimize dirNow or dirAlt
                if (bdryDirs.Count > searchBackup.Count)
                {
                    // The larger group is averaged to redefine its axis, and the other axis is
                    // rebuilt by a cross product with dirZ so the two stay perpendicular; on a
                    // tie, the dirAlt group is averaged.
                    dirNow = bdryDirs[0];
                    for (int i = 1; i < bdryDirs.Count; i++)
                    {
                        Vector3d vi = bdryDirs[i];
                        // Vectors pointing against the running sum are flipped so opposite chords
                        // reinforce rather than cancel: (1,0,0) and (−1,0,0) sum to (2,0,0), not
                        // zero.
                        if (bdryDirs[i] * dirNow < 0) vi = -vi;
                        dirNow += vi;
                    }
                    dirNow = dirNow / bdryDirs.Count;
                    dirNow.Unitize();
                    dirAlt = Vector3d.CrossProduct(dirZ, dirNow);
                }
                else
                {
                    dirAlt = searchBackup[0];
                    for (int i = 1; i < searchBackup.Count; i++)
                    {
                        Vector3d vi = searchBackup[i];
                        if (searchBackup[i] * dirAlt < 0) vi = -vi;
                        dirAlt += vi;
                    }
                    dirAlt = dirAlt / searchBackup.Count;
                    dirAlt.Unitize();
                    dirNow = Vector3d.CrossProduct(dirZ, dirAlt);

                }
                if (isComplete) break;
            }

            dirX = dirNow;
            dirY = dirAlt;

        }


        /// <summary>
        /// Inverse of RemapToPlaneSpace for an orthonormal plane: local (x, y, z) maps to Origin +
        /// x·XAxis + y·YAxis + z·ZAxis. For example, (2, 0, 1) gives Origin + 2·XAxis + ZAxis.
        /// </summary>
        static Point3d ToWorldSpace(Plane plane, Point3d localPoint)
        {
            return new Point3d(plane.Origin + (localPoint.X * plane.XAxis) + (localPoint.Y * plane.YAxis) + (localPoint.Z * plane.ZAxis));
        }

        // Overriden methods

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Stores the limits as JSON under the PlansLimits key, which Read restores when a
            // document is reopened.
            string jsonPlanLimits = JsonConvert.SerializeObject(_plansLimits);
            writer.SetString("PlansLimits", jsonPlanLimits);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string jsonPlanLimits = "";
            // A missing key yields a default PlanLimitsDto rather than null, so CheckAreLimitsMet
            // does not report missing limits for such files.
            if (reader.TryGetString("PlansLimits", ref jsonPlanLimits))
            {
                _plansLimits = JsonConvert.DeserializeObject<PlanLimitsDto>(jsonPlanLimits);
            }
            else
            {
                _plansLimits = new PlanLimitsDto();
            }

            return base.Read(reader);
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        } 

        protected override System.Drawing.Bitmap Icon => Resources.Resources.QuadRemeshIcon;

        /// <summary>
        /// Grasshopper matches saved component instances by this GUID, so it must stay constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("09924f68-d285-41ab-ad7c-586be21f2ffa");
    }
}
