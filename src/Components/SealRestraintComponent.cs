/*
 * Grasshopper component that models a structural silicone seal as spring restraints on the mesh
 * vertices lying along an edge curve. It collects the vertices within tolerance of the curve,
 * sorted by curve parameter. Each vertex gets a local frame built from the curve tangent and the
 * vertex normal. Its UxUy stiffness is elasticity × width / thickness multiplied by the length of
 * seal that vertex owns. When width, thickness or modulus is not positive, no restraints are
 * produced.
 */
using GlassHopper.Definitions;
using UnitsConvert = Galreren.Utilities.Units.UnitsConvert;
using GlassHopper.Resources;
using Grasshopper.Kernel;
using Rhino.Geometry;
using g = Galreren.Geometry;
using Galreren.Model.Restrains;
using Galreren.Model.Elements;
using System.Drawing;
using System.Text.Json.Serialization;
using static Galreren.Model.Restrains.GeometryRestrain;

namespace GlassHopper.Components
{
    public class SealRestraintComponent : GH_Component
    {
        public SealRestraintComponent() : base("Structural Silicone Restraint", "SR", "Create restraints on mesh nodes, setting a coordinate system based on edge curve and a stiffeness from seal property", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESTRAINS]) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The representing glass surface", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "C", "Curve used to capture the mesh nodes", GH_ParamAccess.item);
            pManager.AddNumberParameter("Width", "W", "Width of seal attached to glass", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Thickness", "T", "Thickness of seal attached to glass", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Elastic modulus", "E", "Axial elastic modulus (MPa - psi)", GH_ParamAccess.item, 0.0);
            pManager.AddIntegerParameter("Surface", "S", "Index starting from 0 of fixed surface (from outside to inside)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance to consider a vertex to be part of the curve", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Restraints", "R", "Output Restraints", GH_ParamAccess.list);
        }
        

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var mesh = new Rhino.Geometry.Mesh();
            Curve curve = new LineCurve();
            double width = 0.0;
            double thickness = 0.0;
            double elasticity = 0.0;
            int surfaceIndex = 0;
            double tolerance = 0.01;


            if (!DA.GetData(0, ref mesh)) return;
            if (!DA.GetData(1, ref curve)) return;
            DA.GetData(2, ref width);
            DA.GetData(3, ref thickness);
            DA.GetData(4, ref elasticity);
            DA.GetData(5, ref surfaceIndex);
            DA.GetData(6, ref tolerance);

            var gHRestraints = new List<GH_Restraint>();

            // A non-positive value would give zero or negative stiffness, or divide by zero. In
            // that case the component outputs an empty list with a remark.
            if (width <= 0 || thickness <= 0 || elasticity <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Stiffness is zero so no restrains added.");
                }
            else
            {
                // Width and thickness both go from document units to metres. Their ratio has no
                // unit, so only their consistency matters.
                width = UnitsConvert.Convert(width, UnitsComponent.CurrentDocumentLength(), UnitsConvert.LengthUnits.m, 1);
                thickness = UnitsConvert.Convert(thickness, UnitsComponent.CurrentDocumentLength(), UnitsConvert.LengthUnits.m, 1);
                elasticity = UnitsComponent.ConvertFromUI(elasticity, UnitsComponent.UnitsKinds.Stiffness, UnitsComponent.GetCurrentSystem());

                // Example: width 0.012 and thickness 0.006 give twice the converted modulus.
                double stiffnessMMS = elasticity * width / thickness;

                // Normals are indexed by vertex below, so they are rebuilt whenever there are
                // fewer normals than vertices.
                if (mesh.Normals.Count < mesh.Vertices.Count)
                {
                    mesh.RebuildNormals();
                }

                var pointsAlongCurve = new List<(Point3d point, int index, double parameter)>();
                GetVerticesAlongCurve(mesh, curve, tolerance, ref pointsAlongCurve);

                for (int i = 0; i < pointsAlongCurve.Count; ++i)
                {
                    var pointToRest = pointsAlongCurve[i].point;
                    var normalOfPoint = mesh.Normals[pointsAlongCurve[i].index];
                    var t = pointsAlongCurve[i].parameter;

                    double ownedLength = 0.0;
                    // Each vertex owns half the straight-line distance to each neighbour in the
                    // sorted list. Endpoints get only one half, and a lone vertex gets zero length
                    // and therefore zero stiffness. Example: points at 0, 10 and 30 own 5, 15 and
                    // 10.
                    if (pointsAlongCurve.Count >= 2)
                    {
                        if (i == 0)
                            ownedLength = pointToRest.DistanceTo(pointsAlongCurve[i + 1].point) * 0.5;
                        else if (i == pointsAlongCurve.Count - 1)
                            ownedLength = pointToRest.DistanceTo(pointsAlongCurve[i - 1].point) * 0.5;
                        else
                            ownedLength = (pointToRest.DistanceTo(pointsAlongCurve[i - 1].point) + pointToRest.DistanceTo(pointsAlongCurve[i + 1].point)) * 0.5;
                    }

                    // With a count of 1, index 0 holds the point and index 1 holds the first
                    // derivative, the tangent.
                    var curveDer = curve.DerivativeAt(t, 1);

                    // correction = normal × tangent lies in the glass plane, perpendicular to the
                    // edge. correction × normal then projects the tangent into that plane.
                    // Together they give three mutually perpendicular axes.
                    var correction = Vector3d.CrossProduct(normalOfPoint, curveDer[1]);
                    curveDer[1] = Vector3d.CrossProduct(correction, normalOfPoint);

                    // The frame's origin is the vertex, and its axes are the projected tangent,
                    // the in-plane perpendicular and the normal. The restraint acts on the front
                    // side of the chosen surface index.
                    NodeRestrain restrain = new NodeRestrain(
                        new NodeElement(new g.Point3d(pointToRest.X, pointToRest.Y, pointToRest.Z)),
                        new g.CoordinateSystem(new g.Point3d(pointToRest.X, pointToRest.Y, pointToRest.Z),
                                               new g.Point3d(curveDer[1].X, curveDer[1].Y, curveDer[1].Z),
                                               new g.Point3d(correction.X, correction.Y, correction.Z),
                                               new g.Point3d(normalOfPoint.X, normalOfPoint.Y, normalOfPoint.Z))
                        ){ConstrainedSide = ConstrainedSides.Front, ConstrainedSurfaces = new[] { surfaceIndex } };

                    // The owned length, converted from document units to millimetres, scales
                    // stiffnessMMS to this vertex's share of the seal.
                    restrain.AddStiffness(DOF.UxUy, stiffnessMMS * UnitsConvert.Convert(ownedLength, UnitsComponent.CurrentDocumentLength(), UnitsConvert.LengthUnits.mm, 1));
                    gHRestraints.Add(new GH_Restraint(restrain));
                }
            }

            DA.SetDataList(0, gHRestraints);
        }

        /// <summary>
        /// Scans every vertex. ClosestPoint gives the curve parameter t, and a vertex is kept when
        /// its distance to that curve point is within tolerance. With a null mesh or curve, the ref
        /// list is left as it was passed in.
        /// </summary>
        public static void GetVerticesAlongCurve(Mesh mesh, Curve curve, double tolerance, ref List<(Point3d point, int index, double parameter)> pointAlongCurve)
        {
            if (mesh == null || curve == null) return;

            List<(Point3d point, int index, double parameter)> points = new List<(Point3d point, int index, double parameter)>();

            for (int i = 0; i < mesh.Vertices.Count; ++i)
            {
                Point3d point = mesh.Vertices[i];
                double t;
                if(curve.ClosestPoint(point, out t))
                {
                    var curvePoint = curve.PointAt(t);
                    if(point.DistanceTo(curvePoint) <= tolerance)
                    {
                        points.Add((point, i, t));
                    }
                }
            }

            // The ref list is replaced, not appended to. Sorting by t makes list neighbours also
            // neighbours along the curve, which the owned-length step relies on. OrderBy is
            // stable, so vertices with equal t keep their scan order.
            pointAlongCurve = points.OrderBy(m => m.parameter).ToList();
        }

        protected override Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.RestrainSealIcon;
            }
        }

        public override Guid ComponentGuid => new Guid("c96d1ff2-f33f-4a43-a1ef-27c162cf254a");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
