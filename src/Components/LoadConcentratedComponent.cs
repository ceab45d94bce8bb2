/*
 * Converts a point force on a glass brep into an area load spread over a width by height rectangle
 * around the application point. SolveInstance reads and checks the inputs, then projects the point
 * onto the surface and takes the surface normal, or checks a user orientation against that normal.
 * It builds a local frame, sweeps the rectangle through the glass and intersects it with the brep
 * to get the loaded outline, then samples that outline into points. The force is converted to
 * newtons and divided by the rectangle area in millimetres to give a pressure, stored in either a
 * NormalAreaLoad or an AreaLoad. The load and the intersection curves are the outputs.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Extensions;
using GlassHopper.Helpers;
using GlassHopper.Resources;
using Galreren.Model.Loads;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Parameters;

namespace GlassHopper.Components
{
    /// <summary>
    /// Component for concentrated load definition.
    /// </summary>
    public class LoadConcentratedComponent : GH_Component
    {
        /// <summary>
        /// Initializes the Point Load Component.
        /// </summary>
        public LoadConcentratedComponent()
            : base("Point Load", "PL",
                  "Creates a point load in a rectangular area",
                  "GlassHopper",
                  GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface", "S", "Glass surface", GH_ParamAccess.item);
            pManager.AddPointParameter("Point", "P", "Point of application of the load", GH_ParamAccess.item);
            pManager.AddNumberParameter("Value", "V", "Value of the load (kN - lbf)" + "\n" + "Positive value: the load is applied from Inside to Outside" + "\n" + "Negative value: the load is applied from Outside to Inside.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, 30.0);
            pManager.AddNumberParameter("Height", "H", "Height of the load area (Rhino units)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Width", "W", "Width of the load area (Rhino units)", GH_ParamAccess.item);
            // Orientation is the only optional input; supplying it switches SolveInstance from a
            // NormalAreaLoad to an AreaLoad with explicit components.
            var indexOrientation = pManager.AddVectorParameter("Orientation", "O", "Load application vector (by default is the surface normal). This must be consistent with the normal (orientation•normal > 0)", GH_ParamAccess.item);
            // Named values show the labels "1" and "2" but store 0 and 1, which is why
            // SolveInstance accepts only 0 or 1 and adds 1 when naming the load case.
            var indexLoadCase = pManager.AddIntegerParameter("LoadCase", "LC", "Load case, can be 1 or 2", GH_ParamAccess.item, 0);
            
            pManager[indexOrientation].Optional = true;

            if (pManager[indexLoadCase] is Param_Integer loadCaseIndexParameter)
            {
                loadCaseIndexParameter.ClearNamedValues();
                loadCaseIndexParameter.AddNamedValue("1", 0);
                loadCaseIndexParameter.AddNamedValue("2", 1);
            }
        }

        /// <summary>
        /// Registers all the output parameters of this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Load", "L", "The created load", GH_ParamAccess.list);
            pManager.AddCurveParameter("Area", "A", "List of curves representing the area of the load", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These starting values are overwritten whenever GetData succeeds. Duration has a
            // registered default of 30, so the local 3 is not what normally reaches the load.
            Brep surface = new();
            Point3d point = default;
            double value = default;
            double duration = 3;
            double height = default;
            double width = default;
            Vector3d orientation = Vector3d.Zero;
            bool isUniform = true; //default: point normal to surface
            int loadCaseIndex = 1;

            if (!DA.GetData(0, ref surface)) return;
            if (!DA.GetData(1, ref point)) return;
            if (!DA.GetData(2, ref value)) return;
            if (!DA.GetData(3, ref duration)) return;
            // Durations longer than the 50-year limit are capped with a warning rather than
            // rejected.
            if (duration > ConstValues.DurationLimit50Years)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }
            if (!DA.GetData(4, ref height)) return;
            if (!DA.GetData(5, ref width)) return;

            //optional input
            if (DA.GetData(6, ref orientation)) isUniform = false;
            if (!DA.GetData(7, ref loadCaseIndex)) return;

            // Any value other than the stored 0 or 1, such as a typed 2, stops the solve here.
            if (loadCaseIndex != 0 && loadCaseIndex != 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Load case index invalid. Choose between 1 or 2'.");
                return;
            }

            // Length of one document unit in millimetres. In a metre document this is 1000, so a
            // height of 0.2 becomes 200 mm.
            double toMmMultiplier = Galreren.Utilities.Units.UnitsConvert.Convert(
                1,
                UnitsComponent.CurrentDocumentLength(),
                Galreren.Utilities.Units.UnitsConvert.LengthUnits.mm);

            double heightMillimeter = height * toMmMultiplier;
            double widthMillimeter = width * toMmMultiplier;

            // The 50 mm minimums are checked in millimetres so the limit is the same whatever the
            // document unit.
            if (heightMillimeter < 50)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unsupported area height. Must be greater or equal to 50 mm.");
                return;
            }

            if (widthMillimeter < 50)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unsupported area width. Must be greater or equal to 50 mm.");
                return;
            }

            // On Brep surface
            if (orientation == Vector3d.Zero)
            {
                //the point is set normal to the surface
                if (!surface.ClosestPoint(
                    point,
                    out point,
                    out _, out _, out _,
                    heightMillimeter * widthMillimeter / toMmMultiplier, // the reach it has in millimetres, whatever the document unit
                    out orientation))
                {
                    // Reached when ClosestPoint finds no brep point within the search distance.
                    // For example, in a metre document with 200 by 300 mm, that distance is 200 *
                    // 300 / 1000 = 60 units. On success, point has been moved onto the glass and
                    // orientation holds the surface normal there.
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unable to find the point on the glass.");
                    return;
                }
            }
            else
            {
                //the vector is consistent with the surface normal
                if (!surface.ClosestPoint(
                    point,
                    out _,
                    out _, out _, out _,
                    heightMillimeter * widthMillimeter / toMmMultiplier,
                    out Vector3d normal) || normal * orientation <= 0)
                {
                    // Fails either when no closest point lies within the search distance or when
                    // the supplied vector points against the normal or across it (dot product zero
                    // or below).
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The orientation must be consistent with the glass normal (orientation•normal > 0). You have to use the Value parameter to change the side to which the force is applied.");
                    return;
                }

                //the point is set on the glass surface
                point = surface.ClosestPoint(point);
            }

            //Get local reference system
            var origin = point;
            // local3 follows the load direction, local1 comes from the helper's reference
            // direction, and local2 is their cross product, so the rectangle's width runs along
            // local1 and its height along local2.
            Vector3d local1 = CommonGeometry.GetDefaultReferenceDirection(orientation); //local x direction
            Vector3d local3 = orientation; //local z direction
            Vector3d local2 = Vector3d.CrossProduct(local1, local3); //local y direction

            //Normalize
            local1.Unitize();
            // Unitizing after the cross product changes only the lengths; the directions already
            // fixed above stay the same.
            local3.Unitize();
            local2.Unitize();

            //Load area construction
            var bBox = surface.GetBoundingBox(true);
            // The bounding-box diagonal is at least as long as any chord of the glass, so
            // offsetting by it on both sides makes the swept prism pass fully through the brep.
            var depth = bBox.Diagonal.Length; //only to be sure to exit from the material

            // The corners use width and height in document units, not the millimetre copies, and
            // start one depth behind the point along -local3.
            var p0 = origin - (local1 * width * 0.5) - (local2 * height * 0.5) - local3 * depth;
            var p1 = origin + (local1 * width * 0.5) - (local2 * height * 0.5) - local3 * depth;
            var p2 = origin + (local1 * width * 0.5) + (local2 * height * 0.5) - local3 * depth;
            var p3 = origin - (local1 * width * 0.5) + (local2 * height * 0.5) - local3 * depth;

            //Projection area
            var area = new PolylineCurve(new List<Point3d>() { p0, p1, p2, p3, p0 });
            // Sweeping the closed rectangle along local3 for twice the depth gives an open prism
            // from -depth to +depth about the application point. Only the first brep returned is
            // used.
            var areaBrep = Brep.CreateFromSweep(new LineCurve(p0, p0 + local3 * depth * 2), area, false, 0.01)[0];

            //Leaping curves
            //Create load area
            //Brep projected is glass brep
            if (!Intersection.BrepBrep(surface, areaBrep, 0.001, out Curve[] crvs, out Point3d[] p))
            {
                // Without intersection curves there is no outline to turn into the load shape.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can't process area");
                return;
            }

            // Both lists get the same points in the same order. geomPoints is used for the Rhino
            // bounding box, and galrerenPoints builds the load polygon.
            var geomPoints = new List<Point3d>();
            var galrerenPoints = new List<Galreren.Geometry.Point3d>();
            foreach (var c in crvs)
            {
                //create load areas
                if (c.TryGetPolyline(out var pl))
                {
                    // Every polyline vertex is taken, including a closing vertex that repeats the
                    // first one.
                    foreach (var pt in pl)
                    {
                        geomPoints.Add(pt);
                        galrerenPoints.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                    }
                }
                else if (c.GetType().Name == "PolyCurve")
                {
                    // A PolyCurve's segments are handled one by one. Straight segments keep only
                    // their endpoints, and curved ones are sampled.
                    var polyCurve = (PolyCurve)c;
                    foreach (var curve in polyCurve.GetSubCurvesCompat())
                    {
                        // Each linear segment adds both endpoints, so a vertex shared by two
                        // segments appears twice in the point lists.
                        if (curve.IsLinear())
                        {
                            var pt = curve.PointAtStart;
                            geomPoints.Add(pt);
                            galrerenPoints.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));

                            pt = curve.PointAtEnd;
                            geomPoints.Add(pt);
                            galrerenPoints.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                        }
                        else
                        {
                            // The segment count equals the segment length in millimetres, giving
                            // roughly 1 mm spacing. A 40 mm arc gives 40 segments and, with ends
                            // included, 41 points.
                            foreach (double t in curve.DivideByCount((int)(curve.GetLength() * toMmMultiplier), true))
                            {
                                var pt = curve.PointAt(t);
                                geomPoints.Add(pt);
                                galrerenPoints.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                            }
                        }
                    }
                }
                else
                {
                    // Other curve types are sampled the same way, at about one point per
                    // millimetre of length.
                    foreach (double t in c.DivideByCount((int)(c.GetLength() * toMmMultiplier), true))
                    {
                        var pt = c.PointAt(t);
                        geomPoints.Add(pt);
                        galrerenPoints.Add(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                    }
                }
            }

            //Orientation through the area load
            if (orientation == Vector3d.Zero)
            {
                // When orientation is still zero here, point and normal are re-read at the centre
                // of the sampled area's bounding box, using that box's diagonal as the search
                // distance.
                var areaBBox = new BoundingBox(geomPoints);
                surface.ClosestPoint(
                    areaBBox.Center,
                    out point,
                    out _, out _, out _,
                    areaBBox.Diagonal.Length,
                    out orientation);
            }

            // A unit vector makes the P1, P2 and P3 components below add up to a vector whose
            // length equals the pressure.
            orientation.Unitize();

            // Only the metric and imperial systems are handled; any other system throws.
            switch (UnitsComponent.GetCurrentSystem())
            {
                case UnitsComponent.UnitsSystems.Metric:
                    value = Galreren.Utilities.Units.UnitsConvert.Convert(
                        value,
                        Galreren.Utilities.Units.UnitsConvert.ForceUnits.kN,
                        Galreren.Utilities.Units.UnitsConvert.ForceUnits.N);
                    break;
                case UnitsComponent.UnitsSystems.Imperial:
                    value = Galreren.Utilities.Units.UnitsConvert.Convert(
                        value,
                        Galreren.Utilities.Units.UnitsConvert.ForceUnits.lbf,
                        Galreren.Utilities.Units.UnitsConvert.ForceUnits.N);
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Dividing the newtons by both millimetre sides gives N/mm². For example, 1 kN over
            // 100 by 100 mm gives 1000 / 100 / 100 = 0.1.
            value /= widthMillimeter; //Newtons
            value /= heightMillimeter; //Newtons/mm^2

            // Without an orientation input the pressure acts along the surface normal. With one,
            // it is split along the unitized orientation.
            Load load;
            if (isUniform)
            {
                //normal direction
                load = new NormalAreaLoad
                {
                    LoadCase = new Galreren.Model.LoadCases.LoadCase($"Point load {loadCaseIndex + 1}", Galreren.Model.LoadCases.LoadCase.LoadCaseTypes.UserSet),
                    Shape = new Galreren.Geometry.Shape(new Galreren.Geometry.Polygon3d(galrerenPoints, double.MaxValue))
                };
                ((NormalAreaLoad)load).LoadCase.LoadDuration = duration;
                ((NormalAreaLoad)load).Pressure = value;
            }
            else
            {
                //load vector direction
                load = new AreaLoad
                {
                    LoadCase = new Galreren.Model.LoadCases.LoadCase($"Point load {loadCaseIndex + 1}", Galreren.Model.LoadCases.LoadCase.LoadCaseTypes.UserSet),
                    Shape = new Galreren.Geometry.Shape(new Galreren.Geometry.Polygon3d(galrerenPoints, double.MaxValue))
                };
                ((AreaLoad)load).LoadCase.LoadDuration = duration;
                ((AreaLoad)load).P1 = value * orientation.X;
                ((AreaLoad)load).P2 = value * orientation.Y;
                ((AreaLoad)load).P3 = value * orientation.Z;
            }

            // The area output is the raw intersection curves, not the sampled points passed to the
            // load polygon.
            DA.SetData(0, new GH_ObjectWrapper(load));
            DA.SetDataList(1, crvs);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels. Use null if you do not wish to specify an icon.
        /// </summary>
        protected override Bitmap Icon => Resources.Resources.ConcentratedLoadIcon;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7a4743cb-0bad-4596-909a-ff92c56e928c");

        /// <summary>
        /// Places the component in the primary section of its toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
