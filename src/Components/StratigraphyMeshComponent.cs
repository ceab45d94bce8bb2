/*
 * Turns a surface mesh and a glass stratigraphy into a mesh of solid slabs, one for each layer
 * that is not an air chamber. Layer thicknesses, held in millimetres, are converted to document
 * units and summed to a total depth. The Position input uses that depth to place the stack
 * relative to the surface. Walking the layers from the inside, air chambers only advance the
 * running offset. Every other layer is offset from the surface, solidified to its thickness and
 * appended to the result.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using GlassHopper.Resources;
using Rhino.Geometry;
using Galreren.Model.Sections.Glass;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    public class StratigraphyMeshComponent : GH_Component
    {
        public StratigraphyMeshComponent() : base(
            "Stratigraphy Mesh", 
            "SM",
            "Create a mesh representing the stratigraphy",
            "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STRATIGRAPHY])
        {

        }

        public override Guid ComponentGuid
        {
            get { return new Guid("a13d5a92-23fa-4cce-808f-b3f9e001c598"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Glass mesh", GH_ParamAccess.item);
            pManager.AddGenericParameter("Stratigraphy", "S", "The glass stratigraphy", GH_ParamAccess.item);
            // 0 puts the stack on one side of the surface, 1 centres it and 2 puts it on the
            // other. Any other integer acts like 0, because no start offset is set for it.
            int _position = pManager.AddIntegerParameter("Position", "P", "Set the position of the extruded mesh respect to surface", GH_ParamAccess.item, 1);
            Param_Integer _pr = pManager[_position] as Param_Integer;
            _pr.AddNamedValue("Back", 0);
            _pr.AddNamedValue("Middle", 1);
            _pr.AddNamedValue("Front", 2);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Solid Mesh", "SM", "Solid mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Rhino.Geometry.Mesh srfMesh = new Rhino.Geometry.Mesh();
            GlassPlateProperty glass;
            int position = 1;
            GH_ObjectWrapper _wrapper = new GH_ObjectWrapper(this);

            if (!DA.GetData(0, ref srfMesh)) { return; }
            if (!DA.GetData(1, ref _wrapper)) { return; }
            glass = _wrapper.Value as GlassPlateProperty;
            if(glass == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong stratigraphy object");
                return;
            }
            if (!DA.GetData(2, ref position)) { return; }

            // variabili d'appoggio
            double _glassAcc = 0; // distance of the current layer from the surface
            Rhino.Geometry.Mesh finalMesh = new Rhino.Geometry.Mesh();

            // Normalization (?)
            if (srfMesh.Normals.Count != srfMesh.Vertices.Count)
                srfMesh.RebuildNormals();

            // Example: layers of 6, 16 and 6 mm in a millimetre document give a height of 28.
            // Middle then starts at −14, and the panes span −14 to −8 and 8 to 14.
            double height = 0;
            for (int i = 0; i < glass.Count; i++)
            {
                height += glass.GetLayerFromInside(i).Thickness;
            }
            height = UnitsConvert.Convert(height, UnitsConvert.LengthUnits.mm, UnitsComponent.CurrentDocumentLength());

            // Inner position of outer mesh
            if (position == 1)
            {
                _glassAcc = -height * 0.5;
            }
            else if (position == 2)
            {
                _glassAcc = -height;
            }

            for (int i=0;i<glass.Count;i++)
            {
                var l = glass.GetLayerFromInside(i);
                if (l.IsAirChamber)
                {
                    _glassAcc += UnitsConvert.Convert(l.Thickness, UnitsConvert.LengthUnits.mm, UnitsComponent.CurrentDocumentLength());
                }
                else
                {

                    Rhino.Geometry.Mesh pane;
                    // At zero offset the surface mesh is duplicated instead of offset, so in Back
                    // mode the first pane starts on the surface itself.
                    if (_glassAcc == 0)
                        pane = srfMesh.DuplicateMesh();
                    else
                        pane = srfMesh.Offset(_glassAcc);
                    double _width = UnitsConvert.Convert(l.Thickness, UnitsConvert.LengthUnits.mm, UnitsComponent.CurrentDocumentLength());
                    // Offsetting with solidify set gives a slab as thick as the layer. Welding
                    // with a π/4 (45°) angle tolerance keeps sharper edges as creases and joins
                    // the rest.
                    var cut = pane.Offset(_width, true);
                    cut.Weld(System.Math.PI / 4);
                    // Interlayers take this branch too, so each appears as its own slab between
                    // the glass plies.
                    finalMesh.Append(cut);

                    _glassAcc += _width;
                }
            }

            DA.SetData(0, finalMesh);
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.MeshStratigraphyIcon;
            }
        }
    }
}
