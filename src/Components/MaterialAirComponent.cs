/*
 * Grasshopper component that builds an AirMaterial from a name, a density and a thermal expansion
 * coefficient and outputs it wrapped in a GH_ObjectWrapper. Density and expansion are converted
 * from the unit system currently selected through UnitsComponent before the material is created.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Galreren.Model.Materials;
using Settings = GlassHopper.Properties.Settings;


namespace GlassHopper.Components
{
    public class MaterialAirComponent : GH_Component
    {
        public MaterialAirComponent() : base("Air Material", "A", "Creates an air material", Settings.GLASSHOPPER_NAME, GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.MATERIAL])
        {
            
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the material", GH_ParamAccess.item, "IdealGas 20°C");
            pManager.AddNumberParameter("Density", "D", "Density of the material (kg/m^3 - lb/ft^3)", GH_ParamAccess.item, 1.225d);
            pManager.AddNumberParameter("Thermal Expansion", "T", "Alfa Thermal Expansion of the material (1/°C - 1/°F)", GH_ParamAccess.item, 0.003411d);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registered with list access, while SolveInstance sets a single wrapped material into
            // it.
            pManager.AddGenericParameter("AirMaterial", "A", "Air Material instance", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare variables
            string name = "";
            double density = 0.0;
            double thermalExpansion = 0.0;

            // Get data
            if (!DA.GetData(0, ref name)) return;
            // If density or expansion cannot be read, the value stays 0.0 and the material is
            // still created with it.
            if (DA.GetData(1, ref density))
            {
                density = UnitsComponent.ConvertFromUI(density, UnitsComponent.UnitsKinds.Density, UnitsComponent.GetCurrentSystem());
            }
            if (DA.GetData(2, ref thermalExpansion))
            {
                // Converted as a thermal-expansion kind, so the same number is read per °C or per
                // °F depending on the current system.
                thermalExpansion = UnitsComponent.ConvertFromUI(thermalExpansion, UnitsComponent.UnitsKinds.ThermalExpansion, UnitsComponent.GetCurrentSystem());
            }
            

            // Create material
            var airMaterial = new AirMaterial(name, density, thermalExpansion);

            // Set output
            DA.SetData(0, new GH_ObjectWrapper(airMaterial));
        }

        /// <summary>
        /// Secondary exposure places it in the second group of the Material panel, after the
        /// primary glass components.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Resources.Resources.AirMaterialIcon;
        public override System.Guid ComponentGuid => new System.Guid("12593d14-459c-46be-9454-b8d55315a643");
    }
}
