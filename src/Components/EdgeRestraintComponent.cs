using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using GlassHopper.Definitions;
using Rhino.Geometry;
using Galreren.Model.Restrains;
using Galreren.Geometry;
using Galreren.Model.Elements;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    /// <summary>
    /// Restrains every mesh vertex within tolerance of the curve, with springs or fixities along a
    /// local frame: X along the curve tangent, Z along the vertex normal, and Y between them.
    /// </summary>
    public class EdgeRestraintComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EdgeRestraintComponent class.
        /// </summary>
        public EdgeRestraintComponent()
          : base("Edge Restraint", "ER",
              "Create restraints on mesh node, setting a coordinate system based on edge curve",
              "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESTRAINS])
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The representing glass surface", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "C", "Curve used to capture the mesh nodes", GH_ParamAccess.item);
            // For each spring, a value above 0 is a stiffness, exactly -1 is a fixed restraint,
            // and any other value leaves that direction free.
            pManager.AddNumberParameter("Spring X", "Sx", "Spring stiffness in X, with X being the curve tangent (MPa - psi). Fix restrain using -1.", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Spring Y", "Sy", "Spring stiffness in Y, with Y being the cross product of X and Z axis (MPa - psi). Fix restrain using -1", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Spring Z", "Sz", "Spring stiffness in Z, with Z being the surface normal (MPa - psi). Fix restrain using -1", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance to consider a vertex to be part of the curve", GH_ParamAccess.item, 0.01);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Restraints", "R", "Output Restraints", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = new Mesh();
            Curve curve = new LineCurve();
            double xRestrain = 0;
            double yRestrain = 0;
            double zRestrain = 0;

            double tol = 0.01;

            if (!DA.GetData(0, ref mesh)) return;
            DA.GetData(1, ref curve);
            DA.GetData(2, ref xRestrain);
            DA.GetData(3, ref yRestrain);
            DA.GetData(4, ref zRestrain);
            DA.GetData(5, ref tol);

            // Only positive stiffnesses are converted, so the -1 and 0 markers pass through
            // unchanged. Metric values are used as MPa directly.
            if (UnitsComponent.GetCurrentSystem() == UnitsComponent.UnitsSystems.Imperial)
            {
                xRestrain = xRestrain > 0 ? UnitsConvert.Convert(xRestrain, UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, power: 1) : xRestrain;
                yRestrain = yRestrain > 0 ? UnitsConvert.Convert(yRestrain, UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, power: 1) : yRestrain;
                zRestrain = zRestrain > 0 ? UnitsConvert.Convert(zRestrain, UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, power: 1) : zRestrain;
            }

            List<GH_Restraint> restraints = new List<GH_Restraint>();

            // Normals are rebuilt when any are missing, so Normals[i] exists for every vertex
            // index.
            if (mesh.Normals.Count < mesh.Vertices.Count) mesh.RebuildNormals();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                Point3f vertex = mesh.Vertices[i];
                Vector3f normal = mesh.Normals[i];

                // Vertices farther than tol from the curve are skipped. A tolerance of 0 puts no
                // limit on the distance.
                if (curve.ClosestPoint(vertex, out double u, tol))
                {
                    Rhino.Geometry.Vector3d[] tan = curve.DerivativeAt(u, 1);

                    // Y = n × t, then X = Y × n, which removes the part of the tangent along the
                    // normal. For n = (0,0,1) and t = (1,0,1), Y = (0,1,0) and X = (1,0,0). None
                    // of the axes is unitized.
                    Rhino.Geometry.Vector3d yAxis = Rhino.Geometry.Vector3d.CrossProduct(new Rhino.Geometry.Vector3d(normal.X, normal.Y, normal.Z), tan[1]);
                    tan[1] = Rhino.Geometry.Vector3d.CrossProduct(yAxis, new Rhino.Geometry.Vector3d(normal.X, normal.Y, normal.Z));

                    NodeRestrain restraint = new NodeRestrain(new NodeElement(new Galreren.Geometry.Point3d(vertex.X, vertex.Y, vertex.Z), null),
                        new CoordinateSystem(new Galreren.Geometry.Point3d(vertex.X, vertex.Y, vertex.Z),
                        new Galreren.Geometry.Point3d((tan[1].X), (tan[1].Y), (tan[1].Z)),
                        new Galreren.Geometry.Point3d((yAxis.X), (yAxis.Y), (yAxis.Z)),
                        new Galreren.Geometry.Point3d(normal.X, normal.Y, normal.Z), "", 0.0001));
                    // Every restraint from this component is single-sided.
                    restraint.ConstrainedSide = GeometryRestrain.ConstrainedSides.Single;


                    // The check is for exactly -1; other negative values, and 0, add nothing for
                    // that direction.
                    if (xRestrain > 0)
                    {
                        restraint.AddStiffness(GeometryRestrain.DOF.X, xRestrain);
                    }
                    else if (xRestrain == -1)
                    {
                        restraint.AddExternalRestrain(GeometryRestrain.DOF.X);
                    }
                    if (yRestrain > 0)
                    {
                        restraint.AddStiffness(GeometryRestrain.DOF.Y, yRestrain);
                    }
                    else if (yRestrain == -1)
                    {
                        restraint.AddExternalRestrain(GeometryRestrain.DOF.Y);
                    }
                    if (zRestrain > 0)
                    {
                        restraint.AddStiffness(GeometryRestrain.DOF.Z, zRestrain);
                    }
                    else if (zRestrain == -1)
                    {
                        restraint.AddExternalRestrain(GeometryRestrain.DOF.Z);
                    }

                    // A captured vertex always gets a restraint, even when all three springs leave
                    // it free.
                    restraints.Add(new GH_Restraint(restraint));
                }
            }

            DA.SetDataList(0, restraints);
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.RestrainIcon;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("70ef240b-9bed-49c4-89f6-2783eccbb684"); }
        }
    }
}
