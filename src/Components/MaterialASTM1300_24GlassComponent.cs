/*
 * Grasshopper component that builds a GlassMaterialAstm24 for ASTM E1300-24 and outputs it wrapped
 * in a GH_ObjectWrapper. It reads the same inputs as the E1300-16 component and converts elastic
 * modulus, density and thermal expansion from the current UnitsComponent system. Probability of
 * breakage is taken as a per-mille integer. Only 1 and 8 are accepted, and the value is divided by
 * 1000 before construction.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Galreren.Model.Materials;
using Settings = GlassHopper.Properties.Settings;

namespace GlassHopper.Components
{
    public class MaterialASTM1300_24GlassComponent : GH_Component
    {
        public MaterialASTM1300_24GlassComponent() : base("Astm E1300-24 Glass Material", "G", "Creates a glass material for ASTM E1300-24 standard", Settings.GLASSHOPPER_NAME, GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.MATERIAL])
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the material", GH_ParamAccess.item, "Glass");
            pManager.AddNumberParameter("Elastic Modulus", "E", "Elastic Modulus of the material (MPa - psi)", GH_ParamAccess.item, 70000d);
            pManager.AddNumberParameter("Poisson", "P", "Poisson of the material", GH_ParamAccess.item, 0.23d);
            pManager.AddNumberParameter("Density", "D", "Density of the material (kg/m^3 - lb/ft^3)", GH_ParamAccess.item, 2500d);
            pManager.AddNumberParameter("Thermal Expansion", "T", "Alfa Thermal Expansion of the material (1/°C - 1/°F)", GH_ParamAccess.item, 9E-6);
            int pTypeId = pManager.AddIntegerParameter("Prestress Type", "PT", "Type of prestress", GH_ParamAccess.item, 1);
            Param_Integer pType = pManager.Param(pTypeId) as Param_Integer;
            pType.AddNamedValue("Annealed", 1);
            pType.AddNamedValue("Heat Strengthened", 2);
            pType.AddNamedValue("Fully Tempered", 3);
            // Entered in per mille, default 8. The named values offer 1 and 8, and SolveInstance
            // rejects any other integer.
            int probabilityOfBreakageId = pManager.AddIntegerParameter("Probability of Breakage (1‰ or 8‰)", "Prob", "Probability of breakage of the material, possible values are 1‰ or 8‰", GH_ParamAccess.item, 8);
            Param_Integer probabilityOfBreakage = pManager.Param(probabilityOfBreakageId) as Param_Integer;
            probabilityOfBreakage.AddNamedValue("1‰", 1);
            probabilityOfBreakage.AddNamedValue("8‰", 8);         
            pManager.AddNumberParameter("Psi Surface", "Psi", "Psi surface of the material", GH_ParamAccess.item, 1d);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("GlassMaterial", "G", "Glass Material instance", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare variables
            string name = "";
            double elasticModulus = 0.0;
            double poisson = 0.0;
            double density = 0.0;
            double thermalExpansion = 0.0;
            int prestressType = 1;
            // Matches the input's default; it is used only if GetData fails, and then
            // SolveInstance returns anyway.
            int probabilityOfBreakage = 8;
            double psiSurface = 0.0;

            // Get data
            if (!DA.GetData(0, ref name)) return;
            if (DA.GetData(1, ref elasticModulus))
            {
                // Converted with the unit system current at solve time. A failed read leaves 0.0
                // and the solve goes on.
                elasticModulus = UnitsComponent.ConvertFromUI(elasticModulus, UnitsComponent.UnitsKinds.Stiffness, UnitsComponent.GetCurrentSystem());

            }
            if (!DA.GetData(2, ref poisson)) return;
            if (DA.GetData(3, ref density))
            {
                density = UnitsComponent.ConvertFromUI(density, UnitsComponent.UnitsKinds.Density, UnitsComponent.GetCurrentSystem());

            }
            if (DA.GetData(4, ref thermalExpansion))
            {
                thermalExpansion = UnitsComponent.ConvertFromUI(thermalExpansion, UnitsComponent.UnitsKinds.ThermalExpansion, UnitsComponent.GetCurrentSystem());
            }
            // Cast to GlassMaterialAstm.PrestressTypes, the same enum the E1300-16 component uses,
            // so 1 to 3 carry the same meaning.
            if (!DA.GetData(5, ref prestressType)) return;
            if (!DA.GetData(6, ref probabilityOfBreakage)) return;
            // Only 1 and 8 reach construction. 8 becomes 8 / 1000d = 0.008 and 1 becomes 0.001;
            // the d suffix keeps this from being integer division, which would give 0.
            switch (probabilityOfBreakage)
            {
                case 1:
                case 8:
                    // Psi is read only after the probability passes, so an invalid probability
                    // never produces output.
                    if (!DA.GetData(7, ref psiSurface)) return;

                    // Create material
                    var material = new GlassMaterialAstm24(name, elasticModulus, poisson, density, thermalExpansion, (GlassMaterialAstm.PrestressTypes)prestressType, probabilityOfBreakage / 1000d, psiSurface);

                    // Set output
                    DA.SetData(0, new GH_ObjectWrapper(material));
                    break;
                default:
                    // Any other integer, for example 5, adds this error and sets no output for
                    // this solve.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Probability of breakage, possible values are 1‰ or 8‰");
                    break;
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resources.Resources.ASTM_24GlassMaterialIcon;
        /// <summary>
        /// Identifier Grasshopper uses to match saved components to this class; changing it stops
        /// existing files from loading this component.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("582aecbd-526a-4702-a1d3-346ba102a199");
    }
}
