/*
 * Grasshopper component that builds a GlassMaterialEn16612 from eleven inputs and outputs it
 * wrapped in a GH_ObjectWrapper. Elastic modulus, Fgk, density and thermal expansion are converted
 * from the unit system currently selected through UnitsComponent. The five integer inputs offer
 * named menu values taken from the nested GlassMaterialEn16612 enums and are cast back to those
 * enums before construction. The input order here fixes the GetData indices in SolveInstance, so
 * adding or moving an input means renumbering every later index.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Galreren.Model.Materials;
using System;
using static Galreren.Model.Materials.GlassMaterialEn16612;
using Settings = GlassHopper.Properties.Settings;



namespace GlassHopper.Components
{
    public class MaterialEN16612GlassComponent : GH_Component
    {
        public MaterialEN16612GlassComponent() : base("EN16612 Glass Material", "G", "Creates a glass material for EN16612 standard", Settings.GLASSHOPPER_NAME, GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.MATERIAL])
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the material", GH_ParamAccess.item, "Glass");
            pManager.AddNumberParameter("Elastic Modulus", "E", "Elastic Modulus of the material (MPa - psi)", GH_ParamAccess.item, 70000d);
            pManager.AddNumberParameter("Poisson", "P", "Poisson of the material", GH_ParamAccess.item, 0.23d);
            // Stress input, index 3, default 45 in the current display units. It is converted with
            // the Stress kind, unlike the modulus, which uses Stiffness.
            pManager.AddNumberParameter("Fgk", "F", "Fgk of the material (MPa - psi)", GH_ParamAccess.item, 45d);
            pManager.AddNumberParameter("Density", "D", "Density of the material (kg/m^3 - lb/ft^3)", GH_ParamAccess.item, 2500d);
            pManager.AddNumberParameter("Thermal Expansion", "T", "Alfa Thermal Expansion of the material (1/°C - 1/°F)", GH_ParamAccess.item, 9E-6);
            // Each named value is the enum member's own integer, so a menu choice casts back to
            // the same member. The default 0 is cast to GlassTypes unchanged.
            int gtId = pManager.AddIntegerParameter("Glass Type", "GT", "Glass Type of the material", GH_ParamAccess.item, 0);
            Param_Integer gt = pManager.Param(gtId) as Param_Integer;
            gt.AddNamedValue("Float", (int)GlassTypes.Float);
            gt.AddNamedValue("Drawn sheet", (int)GlassTypes.Drawn);
            gt.AddNamedValue("Enamelled float or drawn sheet", (int)GlassTypes.Enamelled);
            gt.AddNamedValue("Patterned", (int)GlassTypes.Patterned);
            gt.AddNamedValue("Enamelled patterned", (int)GlassTypes.EnamelledPatterned);
            gt.AddNamedValue("Polished wired", (int)GlassTypes.Polished);
            gt.AddNamedValue("Patterned wired", (int)GlassTypes.PatternedWired);
            // Only two named values are offered, but any integer entered is cast to
            // SurfaceTreatments as is.
            int stId = pManager.AddIntegerParameter("Surface Treatment", "ST", "Surface Treatment of the material", GH_ParamAccess.item, 0);
            Param_Integer st = pManager.Param(stId) as Param_Integer;
            st.AddNamedValue("As produced", (int)SurfaceTreatments.AsProduced);
            st.AddNamedValue("Sand blasted", (int)SurfaceTreatments.SandBlasted);
            // Default 0 is passed as PrestressTypes without a lookup, so it depends on the enum's
            // numbering.
            int ptId = pManager.AddIntegerParameter("Prestress Type", "PT", "Prestress Type of the material", GH_ParamAccess.item, 0);
            Param_Integer pt = pManager.Param(ptId) as Param_Integer;
            pt.AddNamedValue("Annealed", (int)PrestressTypes.Annealed);
            pt.AddNamedValue("Thermally toughened", (int)PrestressTypes.Thermally);
            pt.AddNamedValue("Heat strengthened", (int)PrestressTypes.Heat);
            pt.AddNamedValue("Chemically strengthened", (int)PrestressTypes.Chemically);
            // The only enum input whose default is 1 rather than 0; it is cast to
            // ManufactoringProcesses like the others.
            int mpId = pManager.AddIntegerParameter("Manufactoring Process", "MP", "Manufactoring process of the material", GH_ParamAccess.item, 1);
            Param_Integer mp = pManager.Param(mpId) as Param_Integer;
            mp.AddNamedValue("None", (int)ManufactoringProcesses.None);
            mp.AddNamedValue("Horizontal toughening", (int)ManufactoringProcesses.Horizontal);
            mp.AddNamedValue("Vertical toughening", (int)ManufactoringProcesses.Vertical);
            // Eight edge types are offered. The integer is cast to GlassEdgeTypes with no range
            // check in this component.
            int geId = pManager.AddIntegerParameter("GlassEdgeType", "GE", "Glass edge type of the material", GH_ParamAccess.item, 0);
            Param_Integer ge = pManager.Param(geId) as Param_Integer;
            ge.AddNamedValue("AsCut", (int)GlassEdgeTypes.AsCut);
            ge.AddNamedValue("Arrissed", (int)GlassEdgeTypes.Arrissed);
            ge.AddNamedValue("Ground", (int)GlassEdgeTypes.Ground);
            ge.AddNamedValue("SmoothGround", (int)GlassEdgeTypes.SmoothGround);
            ge.AddNamedValue("Polished", (int)GlassEdgeTypes.Polished);
            ge.AddNamedValue("Sawn", (int)GlassEdgeTypes.Sawn);
            ge.AddNamedValue("Other", (int)GlassEdgeTypes.Other);
            ge.AddNamedValue("Seamed", (int)GlassEdgeTypes.Seamed);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registered with list access, while SolveInstance sets a single wrapped material into
            // it.
            pManager.AddGenericParameter("GlassMaterial", "G", "Glass Material instance", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare variables
            string name = "";
            // These starting values stay in place only when GetData fails. Every input has a
            // default, so unwired inputs still deliver their defaults.
            double elasticModulus = 0.0;
            double poisson = 0.0;
            double fgk = 0.0;
            double density = 0.0;
            double thermalExpansion = 0.0;
            int glassType = 0;
            int surfaceTreatment = 0;
            int prestressType = 0;
            int manufacturingProcess = 0;
            int glassEdgeType = 0;

            // Get data
            if (!DA.GetData(0, ref name)) return;
            // A failed read of any of the four converted inputs leaves 0.0 and the solve
            // continues. A failed read of name, Poisson or any enum input returns with no output.
            if (DA.GetData(1, ref elasticModulus))
            {
                elasticModulus = UnitsComponent.ConvertFromUI(elasticModulus, UnitsComponent.UnitsKinds.Stiffness, UnitsComponent.GetCurrentSystem());
            }
            if (!DA.GetData(2, ref poisson)) return;
            if (DA.GetData(3, ref fgk))
            {
                // Converted with the unit system current at solve time, so the default 45 means 45
                // in whichever stress unit is active.
                fgk = UnitsComponent.ConvertFromUI(fgk, UnitsComponent.UnitsKinds.Stress, UnitsComponent.GetCurrentSystem());
            }
            if (DA.GetData(4, ref density))
            {
                density = UnitsComponent.ConvertFromUI(density, UnitsComponent.UnitsKinds.Density, UnitsComponent.GetCurrentSystem());
            }
            if (DA.GetData(5, ref thermalExpansion))
            { 
                thermalExpansion = UnitsComponent.ConvertFromUI(thermalExpansion, UnitsComponent.UnitsKinds.ThermalExpansion, UnitsComponent.GetCurrentSystem());
            }
            // The five enum inputs are read by index 6 to 10 in their registration order.
            if (!DA.GetData(6, ref glassType)) return;
            if (!DA.GetData(7, ref surfaceTreatment)) return;
            if (!DA.GetData(8, ref prestressType)) return;
            if (!DA.GetData(9, ref manufacturingProcess)) return;
            if (!DA.GetData(10, ref glassEdgeType)) return;

            // Create material
            var material = new GlassMaterialEn16612(name, elasticModulus, poisson, fgk, density, thermalExpansion, (GlassTypes)glassType, (SurfaceTreatments)surfaceTreatment, (PrestressTypes)prestressType, (ManufactoringProcesses)manufacturingProcess, (GlassEdgeTypes)glassEdgeType);

            // Set output
            DA.SetData(0, new GH_ObjectWrapper(material));
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resources.Resources.EnGlassMaterialIcon;
        /// <summary>
        /// Identifier Grasshopper uses to match saved components to this class; changing it stops
        /// existing files from loading this component.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("36d3c420-1bbe-4ae9-b3a8-c2734b8608c8");
    }
}
