/*
 * Creates a node restraint at every vertex of a mesh that lies within a tolerance of a given
 * point, and outputs the restraints as a list. Each restraint gets a local frame and a per-axis
 * spring stiffness or fixity. Before the loop, the tolerance and spring inputs are put into
 * document length units and MPa. Inside the loop, each matched vertex's frame is built from its
 * mesh normal and whichever orientation vectors were supplied.
 */
using GlassHopper.Definitions;
using GlassHopper.Helpers;
using GlassHopper.Parameters;
using GlassHopper.Resources;
using Grasshopper.Kernel;
using Galreren.Model.Elements;
using Galreren.Model.Restrains;
using Galreren.Utilities.Units;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GlassHopper.Components
{
    public class PointRestraintComponent : GH_Component
    {
        public PointRestraintComponent() : base("Point Restraint", "PR", "Create restraint on mesh node in given position.", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESTRAINS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The representing glass surface", GH_ParamAccess.item);
            pManager.AddPointParameter("Point", "P", "Point used to capture the mesh nodes", GH_ParamAccess.item);
            pManager.AddNumberParameter("Spring X", "Sx", "Spring stiffness in X (MPa - psi). Fix restrain using -1", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Spring Y", "Sy", "Spring stiffness in Y (MPa - psi). Fix restrain using -1", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Spring Z", "Sz", "Spring stiffness in Z (MPa - psi). Fix restrain using -1", GH_ParamAccess.item, 0);
            pManager.AddVectorParameter("Orientation X", "Ox", "X axis. (default: cross product between Y axis and mesh normal if is not vertical, otherwise the world X)", GH_ParamAccess.item);
            pManager[5].Optional = true;
            pManager.AddVectorParameter("Orientation Y", "Oy", "Y axis. (default: world Z if mesh normal is not vertical, otherwise the world Y)", GH_ParamAccess.item);
            pManager[6].Optional = true;
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance to consider a vertex to be part of the restraint (Rhino Units)", GH_ParamAccess.item);
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Restraints", "R", "Output Restraints", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = new Mesh();
            Point3d point = Point3d.Unset;
            // 0.01 is the tolerance used when input T is empty, read as metres and converted
            // below.
            double springX = 0, springY = 0, springZ = 0, tolerance = 0.01;
            Vector3d orientX = Vector3d.Zero, orientY = Vector3d.Zero;

            if (!DA.GetData(0, ref mesh))
                return;

            if (!DA.GetData(1, ref point))
                return;

            DA.GetData(2, ref springX);
            DA.GetData(3, ref springY);
            DA.GetData(4, ref springZ);
            DA.GetData(5, ref orientX);
            DA.GetData(6, ref orientY);

            // The fallback value is converted from metres to the document's length unit, so the
            // tolerance always ends up in Rhino units.
            if (!DA.GetData(7, ref tolerance))
                tolerance = UnitsConvert.Convert(tolerance, UnitsConvert.LengthUnits.m, UnitsComponent.CurrentDocumentLength(), 1);

            // Only positive springs are converted, so the flag values 0 and -1 keep their meaning
            // under imperial units.
            if (UnitsComponent.GetCurrentSystem() == UnitsComponent.UnitsSystems.Imperial)
            {
                springX = springX <= 0 ? springX : UnitsConvert.Convert(springX, UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, 1);
                springY = springY <= 0 ? springY : UnitsConvert.Convert(springY, UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, 1);
                springZ = springZ <= 0 ? springZ : UnitsConvert.Convert(springZ, UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, 1);
            }

            List<GH_Restraint> restraints = new List<GH_Restraint>();

            // Normals are rebuilt when there are fewer of them than vertices, so mesh.Normals[i]
            // exists for every vertex index used below.
            if (mesh.Normals.Count < mesh.Vertices.Count)
                mesh.RebuildNormals();

            // A zero vector counts as "not supplied". The flags are taken before the loop because
            // orientX and orientY are overwritten for each matched vertex, and a later vertex
            // would otherwise treat the previous vertex's frame as user input.
            bool orientXrequired = orientX == Vector3d.Zero;
            bool orientYrequired = orientY == Vector3d.Zero;

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                Point3f pt = mesh.Vertices[i];

                // The distance test is inclusive, so a vertex exactly at the tolerance is
                // captured.
                if (point.DistanceTo(new Point3d(pt.X, pt.Y, pt.Z)) <= tolerance)
                {
                    Vector3d normalZ = mesh.Normals[i];

                    if (orientXrequired && orientYrequired)
                    {
                        // With neither axis given and a normal that is not exactly ±Z, Y starts as
                        // a reference direction, then X = Y×N and Y = N×X make the frame
                        // orthogonal. For example, normal (1,0,0) and reference (0,0,1) give X =
                        // (0,1,0) and Y = (0,0,1).
                        if (normalZ != Vector3d.ZAxis && normalZ != -Vector3d.ZAxis)
                        {
                            orientY = CommonGeometry.GetDefaultReferenceDirection(normalZ);

                            orientX = Vector3d.CrossProduct(orientY, normalZ);
                            orientY = Vector3d.CrossProduct(normalZ, orientX);
                        }
                        else
                        {
                            // For an exactly vertical normal, the world axes are used, and a
                            // downward normal is replaced by +Z.
                            orientX = Vector3d.XAxis;
                            orientY = Vector3d.YAxis;
                            normalZ = Vector3d.ZAxis;
                        }
                    }
                    else if (orientXrequired && !orientYrequired)
                    {
                        // With only Y given: X = Y×N, then Z = X×Y, so Z is perpendicular to the
                        // user's Y even when Y is not perpendicular to the normal.
                        orientX = Vector3d.CrossProduct(orientY, normalZ);
                        normalZ = Vector3d.CrossProduct(orientX, orientY);
                    }
                    else if (!orientXrequired && orientYrequired)
                    {
                        // With only X given: Y = N×X, then Z = X×Y.
                        orientY = Vector3d.CrossProduct(normalZ, orientX);
                        normalZ = Vector3d.CrossProduct(orientX, orientY);
                    }
                    else if (!orientXrequired && !orientYrequired)
                    {
                        // With both given, the normal is ignored: Z = X×Y, and Y is recomputed as
                        // Z×X so it is perpendicular to X even if the inputs were not.
                        normalZ = Vector3d.CrossProduct(orientX, orientY);
                        orientY = Vector3d.CrossProduct(normalZ, orientX);
                    }

                    // Normalizing makes all three frame axes unit length, whatever the magnitude
                    // of the inputs or cross products.
                    orientX.Unitize();
                    orientY.Unitize();
                    normalZ.Unitize();

                    // The frame's axis directions are passed as Galreren Point3d values that carry
                    // vector components. The origin is the vertex itself.
                    NodeRestrain nodeRestrain = new NodeRestrain(new NodeElement(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z)),
                                                                 new Galreren.Geometry.CoordinateSystem(new Galreren.Geometry.Point3d(pt.X, pt.Y, pt.Z),
                                                                                      new Galreren.Geometry.Point3d(orientX.X, orientX.Y, orientX.Z),
                                                                                      new Galreren.Geometry.Point3d(orientY.X, orientY.Y, orientY.Z),
                                                                                      new Galreren.Geometry.Point3d(normalZ.X, normalZ.Y, normalZ.Z)))
                    {
                        ConstrainedSide = GeometryRestrain.ConstrainedSides.Side1
                    };

                    // A positive value adds a spring, exactly -1 fixes the axis, and 0 or any
                    // other negative value leaves it free. For example, Sx=-1, Sy=0, Sz=50 fixes
                    // ReX, frees ReY and adds a stiffness of 50 to ReZ.
                    if (springX > 0)
                        nodeRestrain.AddStiffness(GeometryRestrain.DOF.ReX, springX);
                    else if (springX == -1)
                        nodeRestrain.AddExternalRestrain(GeometryRestrain.DOF.ReX);

                    if (springY > 0)
                        nodeRestrain.AddStiffness(GeometryRestrain.DOF.ReY, springY);
                    else if (springY == -1)
                        nodeRestrain.AddExternalRestrain(GeometryRestrain.DOF.ReY);

                    if (springZ > 0)
                        nodeRestrain.AddStiffness(GeometryRestrain.DOF.ReZ, springZ);
                    else if (springZ == -1)
                        nodeRestrain.AddExternalRestrain(GeometryRestrain.DOF.ReZ);

                    // One restraint is added per captured vertex, so the output list is empty when
                    // no vertex lies within tolerance.
                    restraints.Add(new GH_Restraint(nodeRestrain));
                }
            }

            DA.SetDataList(0, restraints);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Resources.Resources.RestrainIcon;

        public override Guid ComponentGuid => new Guid("4281f54d-b0c8-405d-80b9-86218ee2950b");
    }
}
