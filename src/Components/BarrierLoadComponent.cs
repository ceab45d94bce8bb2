/*
 * Turns a glass Brep and a line load into an accidental area load that acts on a horizontal band
 * across the glass. The band is a box 50 mm tall, converted to document units and centred at the
 * given height above the surface's lowest bounding-box point. Its intersection curves with the
 * surface are sampled into a closed point loop, which becomes the load polygon. The line value is
 * converted to N/mm, divided by the 50 mm band height and split along the unit orientation vector.
 * The orientation defaults to the surface normal at the band. Duration is capped at the 50-year
 * limit.
 */
using GlassHopper.Extensions;
using GlassHopper.Helpers;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Galreren.Model.Loads;
using System;
using System.Collections.Generic;
using System.Drawing;
using Galreren.Model.LoadCases;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    public class BarrierLoadComponent : GH_Component
    {
        public BarrierLoadComponent()
          : base("Barrier Load", "BL",
              "Creates a barrier load component",
              "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface", "S", "Glass surface", GH_ParamAccess.item);
            pManager.AddNumberParameter("Value", "V", "Value of the load (kN/m - lb/ft)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, 30.0);
            pManager.AddNumberParameter("Height", "H", "Height from lowest point of the glass", GH_ParamAccess.item);
            int orientationIndex = pManager.AddVectorParameter("Orientation", "O", "Load application vector (default to surface normal, from inside)", GH_ParamAccess.item);
            // The named values show "1" and "2" but store 0 and 1, so the stored index is one less
            // than the displayed case number.
            int loadCaseIndex = pManager.AddIntegerParameter("LoadCase", "LC", "Load case, can be 1 or 2", GH_ParamAccess.item, 0);
            pManager[orientationIndex].Optional = true;
            if (pManager[loadCaseIndex] is Param_Integer iLC)
            {
                iLC.ClearNamedValues();
                iLC.AddNamedValue("1", 0);
                iLC.AddNamedValue("2", 1);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Load", "L", "The created load", GH_ParamAccess.list);
            pManager.AddCurveParameter("Area", "A", "List of curves representing the area of the load", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var surface = new Brep();
            double value = 0;
            double duration = 3;
            double height = 0;
            int loadCaseIndex = 1;

            // Sets the band height in millimetres and later also serves as the divisor that
            // spreads the line load over that height. In a metre document, deltaHeight becomes
            // 0.05.
            int sampling = 50;
            double deltaHeight = Galreren.Utilities.Units.UnitsConvert.Convert(sampling, UnitsConvert.LengthUnits.mm, UnitsComponent.CurrentDocumentLength());

            var orientation = Vector3d.Zero;

            // This is metres per document unit, used to give curves about one division per metre.
            // In a millimetre document cf is 0.001, so a 2500 mm curve gets (int)2.5 = 2 segments.
            double cf = Galreren.Utilities.Units.UnitsConvert.Convert(1, UnitsComponent.CurrentDocumentLength(), UnitsConvert.LengthUnits.m);

            if (!DA.GetData(0, ref surface)) return;
            if (!DA.GetData(1, ref value)) return;
            if (!DA.GetData(2, ref duration)) return;
            if (duration > ConstValues.DurationLimit50Years)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }
            if (!DA.GetData(3, ref height)) return;
            // No return here because the input is optional: a missing vector leaves Zero, which
            // selects the surface-normal default further down.
            DA.GetData(4, ref orientation);
            if (!DA.GetData(5, ref loadCaseIndex)) return;

            // Integers wired in from another component bypass the named values, so anything other
            // than 0 or 1 is rejected.
            if (loadCaseIndex != 0 && loadCaseIndex != 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Load case index invalid. Choose between 1 or 2'.");
                return;
            }

            var bb = surface.GetBoundingBox(true);

            // Example in millimetres: with the lowest point at Z = 0 and a height of 1000, the
            // band runs from Z 975 to 1025.
            var insertionBB = new BoundingBox(new Point3d(bb.Min.X, bb.Min.Y, bb.Min.Z + height - deltaHeight * 0.5),
                new Point3d(bb.Max.X, bb.Max.Y, bb.Min.Z + height + deltaHeight * 0.5));
            // X and Y are widened by one document unit so the box reaches past the glass edges
            // rather than meeting them exactly.
            insertionBB.Min = new Point3d(insertionBB.Min.X - 1, insertionBB.Min.Y - 1, insertionBB.Min.Z);
            insertionBB.Max = new Point3d(insertionBB.Max.X + 1, insertionBB.Max.Y + 1, insertionBB.Max.Z);
            var diag = insertionBB.Diagonal;
            // A band with no positive height is thickened by one unit each way so that
            // CreateFromBox gets a solid.
            if (diag.Z <= 0)
            {
                insertionBB.Min = new Point3d(insertionBB.Min.X, insertionBB.Min.Y, insertionBB.Min.Z - 1);
                insertionBB.Max = new Point3d(insertionBB.Max.X, insertionBB.Max.Y, insertionBB.Max.Z + 1);
            }
            var insertionBrep = Brep.CreateFromBox(insertionBB);

            // This fails when the band misses the glass, for example when the height exceeds the
            // glass height. The 0.001 tolerance is in document units.
            if (!Intersection.BrepBrep(surface, insertionBrep, 0.001, out var intCrvs, out var intPts) || intCrvs == null || intCrvs.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can't process area");
                return;
            }
            var dArea = new List<Point3d>();
            var mArea = new List<Galreren.Geometry.Point3d>();
            // Polylines contribute their vertices. Polycurves contribute the two ends of each
            // linear segment, so shared corners appear twice. Any other curve is divided by
            // length.
            foreach (var crv in intCrvs)
            {
                if (crv.TryGetPolyline(out var polyline))
                {
                    foreach (var pt in polyline)
                    {
                        dArea.Add(pt);
                        mArea.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                    }
                }
                else if (crv.GetType().Name == "PolyCurve")
                {
                    var subs = ((PolyCurve)crv).GetSubCurvesCompat();
                    foreach (var subc in subs)
                    {
                        if (subc.IsLinear())
                        {
                            var pt = subc.PointAtStart;
                            dArea.Add(pt);
                            mArea.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                            pt = subc.PointAtEnd;
                            dArea.Add(pt);
                            mArea.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                        }
                        else
                        {
                            // With includeEnds true, a count of N returns N+1 parameters. Math.Max
                            // keeps at least one segment for curves shorter than a metre.
                            var divs = subc.DivideByCount(Math.Max(1, (int)(subc.GetLength() * cf)), true);
                            foreach (var div in divs)
                            {
                                var pt = subc.PointAt(div);
                                dArea.Add(pt);
                                mArea.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                            }
                        }
                    }
                }
                else
                {
                    var divs = crv.DivideByCount(Math.Max(1, (int)(crv.GetLength() * cf)), true);

                    foreach (var div in divs)
                    {
                        var pt = crv.PointAt(div);
                        dArea.Add(pt);
                        mArea.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                    }
                }
            }
            // The loop is closed by repeating the first point. The comparison is exact, so an end
            // that nearly coincides still gets a duplicate.
            if (dArea[0] != dArea[^1])
            {
                dArea.Add(dArea[0]);
                mArea.Add(mArea[0]);
            }

            if (orientation == Vector3d.Zero)
            {
                var bbArea = new BoundingBox(dArea);
                // The normal is taken at the surface point closest to the centre of the sampled
                // area, searching within the area's bounding-box diagonal.
                surface.ClosestPoint(bbArea.Center, out var cpPt, out var cpIdx, out var cpU, out var cpV, bbArea.Diagonal.Length, out Vector3d cpNor);
                orientation = cpNor;
            }
            // Unitizing keeps the load magnitude out of the vector. A normal of (0, 1, 0), for
            // example, puts the whole value into P2.
            orientation.Unitize();

            switch (UnitsComponent.GetCurrentSystem())
            {
                case UnitsComponent.UnitsSystems.Metric:
                    // Both branches end in N/mm. Metric 1 kN/m is 1000 N over 1000 mm, which is 1
                    // N/mm.
                    value = UnitsConvert.Convert(value, UnitsConvert.ForceOverLengthUnits.kN_o_m, UnitsConvert.ForceOverLengthUnits.N_o_mm);
                    break;
                case UnitsComponent.UnitsSystems.Imperial:
                    value = UnitsConvert.Convert(value, UnitsConvert.ForceOverLengthUnits.lb_o_ft, UnitsConvert.ForceOverLengthUnits.N_o_mm);
                    break;
                default:
                    // Unit systems other than Metric and Imperial stop the solve with an
                    // exception.
                    throw new NotImplementedException();
            }

            // This spreads the line load over the 50 mm band as a pressure: 1 N/mm becomes 0.02
            // N/mm².
            value = value / sampling;

            // The case name adds one to the stored index, so index 0 becomes "Barrier 1".
            var areaLoad = new AreaLoad { LoadCase = new LoadCase($"Barrier {loadCaseIndex + 1}", LoadCase.LoadCaseTypes.Accidental) };
            areaLoad.LoadCase.LoadDuration = duration;
            var polygon = new Galreren.Geometry.Polygon3d(mArea, Double.MaxValue);
            areaLoad.Shape = new() { Fill = polygon };

            areaLoad.P1 = orientation.X * value;
            areaLoad.P2 = orientation.Y * value;
            areaLoad.P3 = orientation.Z * value;

            DA.SetData(0, new GH_ObjectWrapper(areaLoad));
            // The area output shows the raw intersection curves, not the sampled loop.
            DA.SetDataList(1, intCrvs);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon => Resources.Resources.BarrierLoadIcon;
        public override Guid ComponentGuid
        {
            get { return new Guid("7a999403-9cb5-4f1e-95ab-48c85929dd04"); }
        }
    }
}
