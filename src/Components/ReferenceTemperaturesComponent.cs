/*
 * Grasshopper component that reads winter, summer and no-season temperatures, converts each one
 * that was read from the current unit system, and bundles them into one ReferenceTemperatures
 * object wrapped for downstream components. If an input read fails, its value stays 0 and is not
 * converted.
 */
using Grasshopper.Kernel;
using GlassHopper.Resources;
using GlassHopper.Definitions;
using Grasshopper.Kernel.Types;
using System.Drawing;
using System.Reflection.PortableExecutable;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    public class ReferenceTemperaturesComponent : GH_Component
    {
        public ReferenceTemperaturesComponent() : base("Reference Temperatures", "T", "Reference temperatures used for bonding stiffness calculation", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS]) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Winter", "W", "Winter temperature (°C - °F)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Summer", "S", "Summer temperature (°C - °F)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("No season", "S", "No season temperature (°C - °F)", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Reference temperatures", "T", "Reference temperatures used for bonding stiffness calculation", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double winter = 0;
            // Conversion runs only when GetData returns true. The summer and no-season inputs
            // below follow the same pattern.
            if (DA.GetData<double>(0, ref winter))
            {
                winter = UnitsComponent.ConvertFromUI(winter, UnitsComponent.UnitsKinds.Temperature, UnitsComponent.GetCurrentSystem());
            }

            double summer = 0;
            if (DA.GetData<double>(1, ref summer))
            {
                summer = UnitsComponent.ConvertFromUI(summer, UnitsComponent.UnitsKinds.Temperature, UnitsComponent.GetCurrentSystem());
            }

            double noSeason = 0;
            if (DA.GetData<double>(2, ref noSeason))
            {
                noSeason = UnitsComponent.ConvertFromUI(noSeason, UnitsComponent.UnitsKinds.Temperature, UnitsComponent.GetCurrentSystem());
            }
            
            // Values are passed by position in the order winter, summer, no season.
            ReferenceTemperatures referenceTemperatures = new ReferenceTemperatures(winter, summer, noSeason);

            // The object is wrapped in GH_ObjectWrapper so it can travel through a generic output.
            // Consumers read it back from Value with a cast, as the extractor components here do
            // with their inputs.
            DA.SetData(0, new GH_ObjectWrapper(referenceTemperatures));
        }

        protected override Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.ReferenceTemperaturesIcon;
            }
        }

        /// <summary>
        /// This fixed GUID identifies the component in saved definitions, so changing it detaches
        /// existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("ec870bc1-2eeb-4fa8-9ffc-22ce4276c429");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
