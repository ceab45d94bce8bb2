/*
 * Builds altitude climate loads by comparing the site's minimum and maximum altitudes with the
 * production altitude. Each altitude is converted from UI units only when the input supplied a
 * value. The summer case uses the maximum altitude and the winter case the minimum, and a case is
 * created only when its altitude differs from production. Both cases share the capped duration,
 * and the output holds zero, one or two wrapped loads, with summer first.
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
    public class ClimateAltitudeComponent : GH_Component
    {
        public ClimateAltitudeComponent()
          : base("Climate - Altitude", "CA",
              "Creates loads for altitude climate load",
              "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Minimum Altitude", "IA", "Minimum altitude for glass position (m - ft)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Maximum Altitude", "AA", "Maximum altitude for glass position (m - ft)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Production Altitude", "PA", "Production altitude (m - ft)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, ConstValues.DurationLimit50Years);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Loads", "L", "The created loads", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double minAlt = 0;
            double maxAlt = 0;
            double proAlt = 0;
            double duration = 0;

            // If GetData fails, the value stays at 0 unconverted. Zero converts to zero, so this
            // matches a converted default.
            if (DA.GetData(0, ref minAlt))
                minAlt = UnitsComponent.ConvertFromUI(minAlt, UnitsComponent.UnitsKinds.Altitude, UnitsComponent.GetCurrentSystem());

            if (DA.GetData(1, ref maxAlt))
                maxAlt = UnitsComponent.ConvertFromUI(maxAlt, UnitsComponent.UnitsKinds.Altitude, UnitsComponent.GetCurrentSystem());

            if (DA.GetData(2, ref proAlt))
                proAlt = UnitsComponent.ConvertFromUI(proAlt, UnitsComponent.UnitsKinds.Altitude, UnitsComponent.GetCurrentSystem());

            if (!DA.GetData(3, ref duration)) return;
            // Longer durations are clamped rather than rejected, and the solve carries on with the
            // warning.
            if (duration > ConstValues.DurationLimit50Years)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }

            // The differences only decide which cases are needed, while each load receives the
            // absolute altitudes. For example, minimum 200, maximum 800 and production 200 yield
            // only the summer load.
            double dAltWin = minAlt - proAlt;
            double dAltSum = maxAlt - proAlt;

            var loads = new List<GH_ObjectWrapper>();

            // The comparison is exact, so a site altitude that differs from production by any
            // amount still creates a load.
            if (dAltSum != 0)
            {
                var loadCase = new ClimateLoadCase("Altitude Summer", ClimateLoadCase.Seasons.Summer, ClimateLoadCase.ClimateTypes.Altitude) { LoadDuration = duration };
                // The site altitude comes before the production altitude in this call. The winter
                // load below follows the same order with the minimum altitude.
                loads.Add(new GH_ObjectWrapper(new ClimateLoad(loadCase, maxAlt, proAlt)));
            }
            if (dAltWin != 0)
            {
                var loadCase = new ClimateLoadCase("Altitude Winter", ClimateLoadCase.Seasons.Winter, ClimateLoadCase.ClimateTypes.Altitude) { LoadDuration = duration };
                loads.Add(new GH_ObjectWrapper(new ClimateLoad(loadCase, minAlt, proAlt)));
            }

            // When all three altitudes are equal, the list is empty and the output is set to no
            // loads.
            DA.SetDataList(0, loads);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon => Resources.Resources.AltitudeIcon;
        public override Guid ComponentGuid
        {
            get { return new Guid("5ec233db-d0a8-412c-a892-9f5142ca3257"); }
        }
    }
}
