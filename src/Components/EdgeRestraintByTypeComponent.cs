/*
 * Grasshopper component that turns a mesh, a curve, an edge-support type and a tolerance into a
 * list of node restraints. SolveInstance reads the inputs and resolves the type into one shared
 * set of restrained degrees of freedom. It then tests every mesh vertex against the curve, and for
 * each vertex within tolerance it builds a local frame from the curve direction and the vertex
 * normal. Each frame is wrapped, with the shared degrees of freedom, in a NodeRestrain and
 * returned as a GH_Restraint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using GlassHopper.Definitions;
using Rhino.Geometry;
using Galreren.Model.Restrains;
using Galreren.Geometry;

namespace GlassHopper.Components
{
    public class EdgeRestraintByTypeComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EdgeRestraintByTypeComponent class.
        /// </summary>
        public EdgeRestraintByTypeComponent()
          : base("Edge Restraint By Type", "ERT",
              "Create restraints on mesh node based on a type, setting a coordinate system based on edge curve",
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
            // The named values let users pick a type from a list in the canvas, while the stored
            // value remains the plain integer that SolveInstance casts back to EdgeSupport.
            var typeIndex = pManager.AddIntegerParameter("Type", "T", "Predefined types in local coordinate system", GH_ParamAccess.item, 0);
            var typeParameter = pManager[typeIndex] as Grasshopper.Kernel.Parameters.Param_Integer;
            typeParameter.AddNamedValue("None", (int)EdgeSupport.None);
            typeParameter.AddNamedValue("Simple", (int)EdgeSupport.Simple);
            typeParameter.AddNamedValue("DoublePendolum", (int)EdgeSupport.DoublePendolum);
            typeParameter.AddNamedValue("SimpleOnPlane", (int)EdgeSupport.SimpleOnPlane);
            typeParameter.AddNamedValue("Fixed", (int)EdgeSupport.Fixed);
            // A vertex counts as on the curve only if its closest curve point is within this
            // distance.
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
            int type = 0;
            EdgeSupport edgeType;

            double tol = 0.01;

            // The mesh is the only input that stops the solve when missing; a missing curve leaves
            // the empty LineCurve default.
            if (!DA.GetData(0, ref mesh)) return;
            DA.GetData(1, ref curve);
            DA.GetData(2, ref type);
            edgeType = (EdgeSupport)type;
            DA.GetData(3, ref tol);

            List<GH_Restraint> restraints = new List<GH_Restraint>();

            // Custom has no named value above but is still treated like None, producing an empty
            // output list.
            if (edgeType == EdgeSupport.None || edgeType == EdgeSupport.Custom)
            {
                //Do Nothing
            }
            else
            {
                // Normals are read by vertex index below, so they are rebuilt whenever there are
                // fewer normals than vertices, to keep Normals[i] valid.
                if (mesh.Normals.Count < mesh.Vertices.Count) mesh.RebuildNormals();
                // Resolved once and shared by every restraint; each node gets its own list of the
                // degrees of freedom.
                EdgeRestrain restrain = EdgeRestrain.ConvertEdgeSupportToDofs(edgeType);
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    Point3f vertex = mesh.Vertices[i];
                    Vector3f normal = mesh.Normals[i];

                    // ClosestPoint returns false when no curve point lies within tol, so vertices
                    // farther away are skipped and u is only used for captured vertices.
                    if (curve.ClosestPoint(vertex, out double u, tol))
                    {
                        // Index 0 of the result is the point on the curve and index 1 the first
                        // derivative, which becomes the frame's x axis; this axis is not unitized
                        // here.
                        Rhino.Geometry.Vector3d[] tan = curve.DerivativeAt(u, 1);
                        Galreren.Geometry.Vector3d xAxis = new Galreren.Geometry.Vector3d(tan[1].X, tan[1].Y, tan[1].Z);
                        // The y axis combines the vertex normal with the curve direction through
                        // the ^ operator and is then unitized.
                        Galreren.Geometry.Vector3d yAxis = new Galreren.Geometry.Vector3d(normal.X, normal.Y, normal.Z) ^ xAxis; yAxis.Unitize();
                        CoordinateSystem localCoord = new CoordinateSystem(new Galreren.Geometry.Point3d(vertex.X, vertex.Y, vertex.Z),
                            xAxis, yAxis, "", 0.0001);
                        NodeRestrain tempNodeRestrain = new NodeRestrain(new Galreren.Model.Elements.NodeElement(new Galreren.Geometry.Point3d(vertex.X, vertex.Y, vertex.Z), null),
                            localCoord, restrain.Restrains.ToList(), "");
                        // These properties are not set by the constructor, so they are copied from
                        // the resolved restraint so every node keeps its side, surfaces and origin
                        // settings.
                        tempNodeRestrain.ConstrainedSide = restrain.ConstrainedSide;
                        tempNodeRestrain.ConstrainedSurfaces = restrain.ConstrainedSurfaces;
                        tempNodeRestrain.Origin = restrain.Origin;
                        restraints.Add(new GH_Restraint(tempNodeRestrain));
                    }
                }
            }

            // The output is always set, so None, Custom or no captured vertices give an empty list
            // rather than no data.
            DA.SetDataList(0, restraints);
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Secondary exposure places the component in the second group of its panel.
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
                return GlassHopper.Resources.Resources.RestrainTypeIcon;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("323219c3-fce7-4d1b-a9e5-83c0722cb6e7"); }
        }
    }
}
