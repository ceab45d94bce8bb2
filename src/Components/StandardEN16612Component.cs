/*
 * Creates an EN 16612 standard object from two user-set partial factors and a consequence-class
 * flag, together with a fixed set of psi combination factors. All three inputs have defaults. Any
 * failed read ends the solve with no output. The psi factors are local constants copied onto the
 * standard, so changing them means editing this method.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Resources;
using Galreren.Model.Standards;

namespace GlassHopper.Components
{
    public class StandardEN16612Component : GH_Component
    {
        public StandardEN16612Component() : base(
            "Standard EN16612", 
            "EN",
            "Creates an EN16612 standard object",
            "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STANDARD])
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // ɣMA defaults to 1.8 and ɣMv to 1.2. Neither is validated, so zero or negative inputs
            // reach the standard as given.
            pManager.AddNumberParameter("ɣMA", "GMA", "Gamma MA", GH_ParamAccess.item, 1.8);
            pManager.AddNumberParameter("ɣMv", "GMv", "Gamma Mv", GH_ParamAccess.item, 1.2);
            pManager.AddBooleanParameter("Consequence Class CC0", "CC0", "Consequence Class CC0", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Standard", "S", "The standard object", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Default values for psi factors
            double Psi0ClimateSummerDeltaP = 0.30;
            double Psi0ClimateSummerDeltaT = 0.30;
            double Psi0ClimateWinterDeltaP = 0.30;
            double Psi0ClimateWinterDeltaT = 0.30;
            double Psi1ClimateSummerDeltaP = 0.30;
            double Psi1ClimateSummerDeltaT = 0.30;
            double Psi1ClimateWinterDeltaP = 0.30;
            double Psi1ClimateWinterDeltaT = 0.30;
            // Every psi factor is 0.30 except Psi2 summer ΔT and both Psi2 winter entries, which
            // are 0.00; Psi2 summer ΔP keeps 0.30.
            double Psi2ClimateSummerDeltaP = 0.30;
            double Psi2ClimateSummerDeltaT = 0.00;
            double Psi2ClimateWinterDeltaP = 0.00;
            double Psi2ClimateWinterDeltaT = 0.00;

            double GammaMA = 0;
            double GammaMv = 0;
            bool ConsequenceClassCC0 = false;

            // The standard is created before the inputs are read, but it is emitted only after all
            // three reads have succeeded.
            var std = new StandardEN16612();

            if(!DA.GetData(0, ref GammaMA)) { return; }
            if(!DA.GetData(1, ref GammaMv)) { return; }
            if(!DA.GetData(2, ref ConsequenceClassCC0)) { return; }

            std.Psi0ClimateSummerDeltaP = Psi0ClimateSummerDeltaP;
            std.Psi0ClimateSummerDeltaT = Psi0ClimateSummerDeltaT;
            std.Psi0ClimateWinterDeltaP = Psi0ClimateWinterDeltaP;
            std.Psi0ClimateWinterDeltaT = Psi0ClimateWinterDeltaT;
            std.Psi1ClimateSummerDeltaP = Psi1ClimateSummerDeltaP;
            std.Psi1ClimateSummerDeltaT = Psi1ClimateSummerDeltaT;
            std.Psi1ClimateWinterDeltaP = Psi1ClimateWinterDeltaP;
            std.Psi1ClimateWinterDeltaT = Psi1ClimateWinterDeltaT;
            std.Psi2ClimateSummerDeltaP = Psi2ClimateSummerDeltaP;
            std.Psi2ClimateSummerDeltaT = Psi2ClimateSummerDeltaT;
            std.Psi2ClimateWinterDeltaP = Psi2ClimateWinterDeltaP;
            std.Psi2ClimateWinterDeltaT = Psi2ClimateWinterDeltaT;

            // The gamma factors and the CC0 flag are copied exactly as read, with no unit
            // conversion applied.
            std.GammaMA = GammaMA;
            std.GammaMv = GammaMv;
            std.ConsequenceClassCC0 = ConsequenceClassCC0;

            // The standard is wrapped so that generic parameters downstream can retrieve it
            // through the wrapper's Value.
            DA.SetData(0, new GH_ObjectWrapper(std));
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return GlassHopper.Resources.Resources.EN16612Icon; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("9903979e-1645-48a8-a089-feef587cab97"); }
        }
    }
}
