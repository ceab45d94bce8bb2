/*
 * Builds an analysis options object from three optional inputs: a thickness kind, a color map
 * theme and a deflection limit. The two integer inputs carry named values so the user picks from a
 * list, and SolveInstance casts the chosen integers back to enums. The deflection limit is
 * converted from the document's length unit to mm before it is checked, and the result leaves
 * through a generic output.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Galreren.Utilities.Units;
using GlassHopper.Definitions;

namespace GlassHopper.Components
{
    #region REGION NUOVO COMPONENT

    /// <summary>
    /// Simple Component with some parameters
    /// </summary>
    public class AnalysisOptionsComponent : GH_Component
    {
        /// <summary>
        /// Registers the name, nickname, description, the GlassHopper tab and the analysis category
        /// looked up in the loader's category table.
        /// </summary>
        public AnalysisOptionsComponent()
            : base("Analysis Options", "O", "Options for glass analysis calculation", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS])
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Each Add call returns the parameter's index, used below to reach the parameter for
            // named values and to mark it optional.
            var type = pManager.AddIntegerParameter("Type of thickness", "T",
                "Nominal or reduced thickness based on standard requirements", GH_ParamAccess.item, (int)TypeOfThicknesses.Nominal);
            if (pManager[type] is Param_Integer tTypeThicknesses)
            {
                tTypeThicknesses.AddNamedValue("Nominal", (int)TypeOfThicknesses.Nominal);
                tTypeThicknesses.AddNamedValue("Minimum EU", (int)TypeOfThicknesses.MinimumEU);
                tTypeThicknesses.AddNamedValue("Minimum USA", (int)TypeOfThicknesses.MinimumUSA);
            }
            var colormap = pManager.AddIntegerParameter("ColorMap", "C", "Color Map to use", GH_ParamAccess.item, (int)MeshColorMapComponent.ColorMapTheme.Viridis);
            if (pManager[colormap] is Param_Integer colormapthemes)
            {
                colormapthemes.AddNamedValue("Viridis", (int)MeshColorMapComponent.ColorMapTheme.Viridis);
                colormapthemes.AddNamedValue("Inferno", (int)MeshColorMapComponent.ColorMapTheme.Inferno);
                colormapthemes.AddNamedValue("Magma", (int)MeshColorMapComponent.ColorMapTheme.Magma);
                colormapthemes.AddNamedValue("Plasma", (int)MeshColorMapComponent.ColorMapTheme.Plasma);
                colormapthemes.AddNamedValue("Rainbow", (int)MeshColorMapComponent.ColorMapTheme.Rainbow);
            }
            // The default of 20 is taken in the document's length unit, because SolveInstance
            // converts whatever value arrives here.
            var deflectionLimit = pManager.AddNumberParameter("Deflection limit", "D",
                "Absolute value of the maximum allowable displacement", GH_ParamAccess.item, 20.0);

            pManager[type].Optional = true;
            pManager[colormap].Optional = true;
            pManager[deflectionLimit].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis options", "O", "The created analysis options", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var typeOfThicknesses = 0;
            // If GetData fails the integer stays 0 and is cast to whichever enum member has value
            // 0.
            DA.GetData(0, ref typeOfThicknesses);

            int tColorMap = 0;
            DA.GetData(1, ref tColorMap);

            double deflectionLimit = 0.0;
            if (DA.GetData(2, ref deflectionLimit))
            {
                // Only a value actually read is converted; otherwise it stays 0 and fails the
                // check below.
                deflectionLimit = UnitsConvert.Convert(deflectionLimit, UnitsComponent.CurrentDocumentLength(),
                    UnitsConvert.LengthUnits.mm, 1);
            }

            // Checked after conversion, so an input of 0 or -5 stops the solve with an error and
            // leaves the output unset.
            if (deflectionLimit <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Deflection limit must be a positive value.");
                return;
            }

            // C# enum casts accept any int, so integers outside the named values pass through
            // unchecked; the limit is narrowed to float.
            var options = new AnalysisOptions()
            {
                UnitsSystem = UnitsComponent.GetCurrentSystem(),
                TypeOfThickness = (TypeOfThicknesses)typeOfThicknesses,
                ResultsColorMap = (MeshColorMapComponent.ColorMapTheme)tColorMap,
                DeflectionLimit = (float)deflectionLimit
            };

            // Wrapped in GH_ObjectWrapper because the output is a generic parameter carrying a
            // plain object.
            DA.SetData(0, new GH_ObjectWrapper(options));
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resources.Resources.OptionsIcon;
        /// <summary>
        /// The GUID identifies the component in saved definitions, so changing it breaks their link
        /// to this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{295ae9ce-7801-4efb-9ce9-5081240c300c}");
    }
    #endregion
}
