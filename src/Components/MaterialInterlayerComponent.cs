/*
 * Grasshopper component that builds an InterlayerMaterial from a name, an elastic modulus, a
 * Poisson ratio, a density and a thermal expansion coefficient, and outputs it wrapped in a
 * GH_ObjectWrapper. Modulus, density and expansion are converted from the unit system currently
 * selected through UnitsComponent. Name and Poisson are passed unchanged.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Galreren.Model.Materials;
using Settings = GlassHopper.Properties.Settings;


namespace GlassHopper.Components
{
    public class MaterialInterlayerComponent : GH_Component
    {
        public MaterialInterlayerComponent() : base("Interlayer Material", "I", "Creates an interlayer material", Settings.GLASSHOPPER_NAME, GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.MATERIAL])
        {
            
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Unlike the glass and air components, the name defaults to empty and the modulus and
            // expansion to 0.0. An unwired component therefore yields a material with zero
            // stiffness and zero expansion.
            pManager.AddTextParameter("Name", "N", "Name of the material", GH_ParamAccess.item, "");
            pManager.AddNumberParameter("Elastic Modulus", "E", "Elastic Modulus of the material (MPa - psi)", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Poisson", "P", "Poisson of the material", GH_ParamAccess.item, 0.49999);
            pManager.AddNumberParameter("Density", "D", "Density of the material (kg/m^3 - lb/ft^3)", GH_ParamAccess.item, 1000d);
            pManager.AddNumberParameter("Thermal Expansion", "T", "Alfa Thermal Expansion of the material (1/°C - 1/°F)", GH_ParamAccess.item, 0.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registered with list access, while SolveInstance sets a single wrapped material into
            // it.
            pManager.AddGenericParameter("InterlayerMaterial", "I", "Interlayer Material instance", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare variables
            string name = "";
            double elasticModulus = 0.0;
            double poisson = 0.0;
            double density = 0.0;
            double thermalExpansion = 0.0;

            // Get data
            if (!DA.GetData(0, ref name)) return;
            if (DA.GetData(1, ref elasticModulus))
            {
                // Conversion uses the unit system current at solve time, so the same typed number
                // gives a different stored modulus after a unit change.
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
                
                

            // Create material
            var interlayerMaterial = new InterlayerMaterial(name, elasticModulus, poisson, density, thermalExpansion);

            // Set output
            DA.SetData(0, new GH_ObjectWrapper(interlayerMaterial));
        }

        /// <summary>
        /// Tertiary exposure places it in the third group of the Material panel, after the primary
        /// glass materials and the secondary air material.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon => Resources.Resources.InterlayerMaterialIcon;
        /// <summary>
        /// Identifier Grasshopper uses to match saved components to this class; changing it stops
        /// existing files from loading this component.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("7ca6c885-067f-4c3b-94d1-520baec0c68c");
    }
}
