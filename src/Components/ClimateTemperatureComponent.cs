/*
 * Builds temperature climate loads from winter and summer temperature fluctuations. Unlike the
 * altitude and pressure components, these inputs are already differences, so no production
 * reference is read. Each value is converted as a difference, and a seasonal case is created only
 * when its fluctuation is nonzero. Both cases share the same capped duration, and the output lists
 * summer before winter.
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
    public class ClimateTemperatureComponent : GH_Component
    {
        public ClimateTemperatureComponent()
          : base("Climate - Temperature", "CT",
              "Creates loads for temperature climate load",
              "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Winter Delta Temperature", "WT", "Temperature fluctuation in winter (°C - °F)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Summer Delta Temperature", "ST", "Temperature fluctuation in summer (°C - °F)", GH_ParamAccess.item, 0);
            // The default duration is 28800 s, which is 8 hours.
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, 28800);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Loads", "L", "The created loads", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double tWin = 0;
            double tSum = 0;
            double duration = 0;

            // Subtracting the converted zero removes any offset in the conversion and keeps only
            // the scale, which is correct for a fluctuation. If the conversion is °F to °C, an 18
            // °F fluctuation gives (18−32)·5/9 − (0−32)·5/9 = 10.
            if (DA.GetData(0, ref tWin))
                tWin = UnitsComponent.ConvertFromUI(tWin, UnitsComponent.UnitsKinds.Temperature, UnitsComponent.GetCurrentSystem()) - UnitsComponent.ConvertFromUI(0, UnitsComponent.UnitsKinds.Temperature, UnitsComponent.GetCurrentSystem());

            if (DA.GetData(1, ref tSum))
                tSum = UnitsComponent.ConvertFromUI(tSum, UnitsComponent.UnitsKinds.Temperature, UnitsComponent.GetCurrentSystem()) - UnitsComponent.ConvertFromUI(0, UnitsComponent.UnitsKinds.Temperature, UnitsComponent.GetCurrentSystem());

            if (!DA.GetData(2, ref duration)) return;
            // Longer durations are clamped to the limit and the solve continues with a warning.
            if (duration > ConstValues.DurationLimit50Years)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }

            var loads = new List<GH_ObjectWrapper>();

            // A zero fluctuation, including an unconverted missing input, creates no load for that
            // season.
            if (tSum != 0)
            {
                var loadCase = new ClimateLoadCase("Temperature Summer", ClimateLoadCase.Seasons.Summer, ClimateLoadCase.ClimateTypes.Temperature) { LoadDuration = duration };
                // The reference is 0 because the value is already a difference, so the load sees
                // the fluctuation directly.
                loads.Add(new GH_ObjectWrapper(new ClimateLoad(loadCase, tSum, 0)));
            }
            if (tWin != 0)
            {
                var loadCase = new ClimateLoadCase("Temperature Winter", ClimateLoadCase.Seasons.Winter, ClimateLoadCase.ClimateTypes.Temperature) { LoadDuration = duration };
                loads.Add(new GH_ObjectWrapper(new ClimateLoad(loadCase, tWin, 0)));
            }

            // When both fluctuations are zero, the list is empty.
            DA.SetDataList(0, loads);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon => Resources.Resources.TemperatureIcon;
        public override Guid ComponentGuid
        {
            get { return new Guid("f20ebacd-d9a0-48fe-baa9-0a312810f3c7"); }
        }
    }
}
