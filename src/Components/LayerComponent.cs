/*
 * Builds one layer object from a material and a thickness, choosing the layer type from the
 * material's runtime type. The thickness is taken in document units and converted to millimetres
 * before the layer is built.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Definitions;
using Galreren.Model.Materials;
using Galreren.Model.Sections.Glass;
using Galreren.Utilities.Units;
using Rhino.FileIO;
using System;
using System.Drawing;

namespace GlassHopper.Components
{
    public class LayerComponent : GH_Component
    {
        public LayerComponent()
          : base("Glass Layer", "L", "Creates a GlassLayer", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STRATIGRAPHY])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "M", "Material of the glass layer", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thickness", "T", "Thickness of the glass layer (Rhino units). " +
                "Note: use the calculated thickness and not the nominal thickness.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Layer", "L", "Layer instance", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper input_material = new();
            double thickness = 0.0;
            // Millimetres in one document length unit; a document in centimetres gives 10, so an
            // input of 1.2 becomes 12 mm.
            double lengthConv = UnitsConvert.Convert(1.0, UnitsComponent.CurrentDocumentLength(),
                UnitsConvert.LengthUnits.mm, 1);
            if (!DA.GetData(0, ref input_material))
                return;
            if (!DA.GetData(1, ref thickness))
                return;

            thickness *= lengthConv;

            // Glass material gives a monolithic pane, air gives an air chamber and interlayer
            // material gives an interlayer, each with an empty name.
            if (input_material.Value is GlassMaterial glassMaterial)
            {
                MonolithicGlass glassLayer = new("", thickness, glassMaterial);
                DA.SetData(0, new GH_ObjectWrapper(glassLayer));
            }
            else if (input_material.Value is AirMaterial airMaterial)
            {
                AirChamber glassLayer = new("", thickness, airMaterial);
                DA.SetData(0, new GH_ObjectWrapper(glassLayer));
            }
            else if (input_material.Value is InterlayerMaterial interlayerInstance)
            {
                Interlayer glassLayer = new("", thickness, interlayerInstance);
                DA.SetData(0, new GH_ObjectWrapper(glassLayer));
            }
            else
            {
                // Any other value, such as a raw number or text, gives an error and no output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not a valid material");
            }
        }

        public override GH_Exposure Exposure { get => GH_Exposure.primary; }

        protected override Bitmap Icon => Resources.Resources.LayerIcon;


        public override Guid ComponentGuid => new Guid("8b94adda-681c-47db-a1b9-8160de8f4753");
    }
}
