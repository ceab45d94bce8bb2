/*
 * Builds atmospheric pressure climate loads by comparing the winter and summer pressures with the
 * production pressure. Each pressure is converted from UI units only when the input supplied a
 * value. A seasonal case is created only when its pressure differs from production, and both cases
 * share the same capped duration. The output holds zero, one or two wrapped loads, with summer
 * first.
 */
using GlassHopper.Helpers;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using Galreren.Model.Loads;
using Galreren.Model.LoadCases;

namespace GlassHopper.Components
{
    public class ClimatePressureComponent : GH_Component
    {
        public ClimatePressureComponent()
          : base("Climate - Pressure", "CP",
              "Creates loads for pressure climate load",
              "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Winter Pressure", "WP", "Winter atmospheric pressure (kPa - psf)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Summer Pressure", "SP", "Summer atmospheric pressure (kPa - psf)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Production Pressure", "PP", "Production atmospheric pressure (kPa - psf)", GH_ParamAccess.item, 0);
            // The default duration is 28800 s, which is 8 hours, unlike the 50-year default of the
            // altitude component.
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, 28800);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Loads", "L", "The created loads", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double winP = 0;
            double sumP = 0;
            double proP = 0;
            double duration = 0;

            // If GetData fails, the value keeps its 0 initial value. Zero converts to zero, so the
            // missing case matches a converted default.
            if (DA.GetData(0, ref winP))
                winP = UnitsComponent.ConvertFromUI(winP, UnitsComponent.UnitsKinds.Pressure, UnitsComponent.GetCurrentSystem());

            if (DA.GetData(1, ref sumP))
                sumP = UnitsComponent.ConvertFromUI(sumP, UnitsComponent.UnitsKinds.Pressure, UnitsComponent.GetCurrentSystem());

            if (DA.GetData(2, ref proP))
                proP = UnitsComponent.ConvertFromUI(proP, UnitsComponent.UnitsKinds.Pressure, UnitsComponent.GetCurrentSystem());

            if (!DA.GetData(3, ref duration)) return;
            // Longer durations are clamped to the limit and the solve continues with a warning.
            if (duration > ConstValues.DurationLimit50Years)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }

            // The differences only decide which seasons are needed, while each load receives the
            // absolute pressures. For example, winter 102, summer 100 and production 100 give only
            // a winter load.
            double dPresWin = winP - proP;
            double dPresSum = sumP - proP;

            var loads = new List<GH_ObjectWrapper>();

            // The comparison is exact, so any nonzero difference creates the case.
            if (dPresSum != 0)
            {
                var loadCase = new ClimateLoadCase("Pressure Summer", ClimateLoadCase.Seasons.Summer, ClimateLoadCase.ClimateTypes.AtmosphericPressure) { LoadDuration = duration };
                // The seasonal pressure comes before the production pressure in this call, the
                // same order as the altitude loads.
                loads.Add(new GH_ObjectWrapper(new ClimateLoad(loadCase, sumP, proP)));
            }
            if (dPresWin != 0)
            {
                var loadCase = new ClimateLoadCase("Pressure Winter", ClimateLoadCase.Seasons.Winter, ClimateLoadCase.ClimateTypes.AtmosphericPressure) { LoadDuration = duration };
                loads.Add(new GH_ObjectWrapper(new ClimateLoad(loadCase, winP, proP)));
            }

            // When both seasonal pressures equal production, the list is empty.
            DA.SetDataList(0, loads);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon => Resources.Resources.PressureIcon;
        public override Guid ComponentGuid
        {
            get { return new Guid("cd15c043-612c-4a96-999b-8d71fd1fa82e"); }
        }
    }
}
