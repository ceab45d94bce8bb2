/*
 * Builds wind loads on glass faces from an external and an internal pressure. Each given value is
 * converted from kPa or psf to MPa according to the active unit system. A shared load case is
 * chosen from the pressure/suction switch and given the capped duration. SolveInstance then emits
 * one UniformNormalAreaLoad for each non-zero value, one on the exterior face and one on the
 * interior face.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Helpers;
using GlassHopper.Resources;
using Galreren.Geometry;
using Galreren.Model.FiniteElementAnalysis;
using Galreren.Model.LoadCases;
using Galreren.Model.Loads;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Parameters;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    /// <summary>
    /// Component for wind load definition.
    /// </summary>
    public class LoadWindComponent : GH_Component
    {
        /// <summary>
        /// Initializes the Wind Component.
        /// </summary>
        public LoadWindComponent()
            : base("Wind Load", "LW",
                  "Creates a load for wind case",
                  "GlassHopper",
                  GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Both pressures default to 0, so their GetData calls normally succeed. A 0 that
            // reaches the load step yields no load for that face.
            pManager.AddNumberParameter("External Value", "VE", "Value of the wind pressure on external face (kPa - psf)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Internal Value", "VI", "Value of the wind pressure on internal face (kPa - psf)", GH_ParamAccess.item, 0);
            // The returned index is discarded; the switch is reached as index 2, and its named
            // values store 0 for pressure and 1 for suction.
            _ = pManager.AddIntegerParameter("Pressure/Suction", "PS", "Set as wind pressure or suction", GH_ParamAccess.item, 0);
            (pManager[2] as Param_Integer).AddNamedValue("Pressure", 0);
            (pManager[2] as Param_Integer).AddNamedValue("Suction", 1);
            // Duration defaults to 3 seconds, the same short duration used for the local fallback.
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, 3);
        }

        /// <summary>
        /// Registers all the output parameters of this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // The list can hold zero, one or two loads, depending on which pressures are non-zero.
            pManager.AddGenericParameter("Loads", "L", "The created loads", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The local 2E-3 survives only if no data is retrieved at index 0, and in that case it
            // skips the unit conversion below.
            double externalValue = 2E-3;
            double internalValue = 0;
            int loadCaseIndex = 0;
            double duration = 3;

            //optional input
            if (DA.GetData(0, ref externalValue))
            {
                // The conversion depends on the active system. For example, a metric 1 kPa becomes
                // 0.001 MPa, and 0 stays 0.
                switch (UnitsComponent.GetCurrentSystem())
                {
                    case UnitsComponent.UnitsSystems.Metric:
                        externalValue = UnitsConvert.Convert(
                            externalValue,
                            UnitsConvert.PressureUnits.kPa,
                            UnitsConvert.PressureUnits.MPa);
                        break;
                    case UnitsComponent.UnitsSystems.Imperial:
                        externalValue = UnitsConvert.Convert(
                            externalValue,
                            UnitsConvert.PressureUnits.psf,
                            UnitsConvert.PressureUnits.MPa);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            //optional input
            if (DA.GetData(1, ref internalValue))
            {
                // The internal value gets the same kPa or psf to MPa conversion as the external
                // one.
                switch (UnitsComponent.GetCurrentSystem())
                {
                    case UnitsComponent.UnitsSystems.Metric:
                        internalValue = UnitsConvert.Convert(
                            internalValue,
                            UnitsConvert.PressureUnits.kPa,
                            UnitsConvert.PressureUnits.MPa);
                        break;
                    case UnitsComponent.UnitsSystems.Imperial:
                        internalValue = UnitsConvert.Convert(
                            internalValue,
                            UnitsConvert.PressureUnits.psf,
                            UnitsConvert.PressureUnits.MPa);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            // Only 0 means pressure; any other integer is treated as suction further down.
            if (!DA.GetData(2, ref loadCaseIndex)) return;

            if (!DA.GetData(3, ref duration)) return;
            // Durations longer than the 50-year limit are capped with a warning, as in the other
            // load components.
            if (duration > ConstValues.DurationLimit50Years)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }

            // Both face loads reference this single LoadCase object, so the duration set next
            // applies to both.
            LoadCase loadCase = loadCaseIndex == 0 ? new LoadCase("Wind Pressure", LoadCase.LoadCaseTypes.WindPressure) : new LoadCase("Wind Suction", LoadCase.LoadCaseTypes.WindSuction);
            loadCase.LoadDuration = duration;
            List<GH_ObjectWrapper> loads = new();

            // With the pressure switch (index 0) the value is negated. For example, an external 1
            // kPa gives -0.001. With suction, the converted value keeps its sign.
            if (externalValue != 0)
            {
                var load = new UniformNormalAreaLoad(loadCaseIndex == 0 ? -externalValue : externalValue, loadCase)
                {
                    FaceSide = Side.Exterior
                };
                loads.Add(new GH_ObjectWrapper(load));
            }
            // The interior load follows the same sign rule and is added after the exterior one, so
            // the output order is exterior then interior.
            if (internalValue != 0)
            {
                var load = new UniformNormalAreaLoad(loadCaseIndex == 0 ? -internalValue : internalValue, loadCase)
                {
                    FaceSide = Side.Interior
                };
                loads.Add(new GH_ObjectWrapper(load));
            }
            // When both converted values are zero, an empty list is output.
            DA.SetDataList(0, loads);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels. Use null if you do not wish to specify an icon.
        /// </summary>
        protected override Bitmap Icon => Resources.Resources.WindIcon;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("5f10422c-3627-470a-ba30-de249595c358");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
