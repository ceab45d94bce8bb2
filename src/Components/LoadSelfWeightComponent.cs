using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Galreren.Model.Loads;
using Rhino.Geometry;
using System;
using System.Drawing;
using GlassHopper.Helpers;
using GlassHopper.Resources;
using Galreren.Utilities.Units;

namespace GlassHopper.Components
{
    /// <summary>
    /// Component for selfweight load definition.
    /// </summary>
    public class LoadSelfWeightComponent : GH_Component
    {
        /// <summary>
        /// Initializes the SelfWeight Component.
        /// </summary>
        public LoadSelfWeightComponent()
            : base("SelfWeight Load", "LSW",
                  "Creates a load for glass self weight",
                  "GlassHopper",
                  GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddVectorParameter("Orientation", "O", "Direction of gravity force", GH_ParamAccess.item, Rhino.Geometry.Vector3d.ZAxis * -1);
            // Optional. When absent, the default 9806.65 mm/s², standard gravity, is used without
            // conversion.
            int acceleration_index = pManager.AddNumberParameter("Acceleration", "A", "Gravity acceleration (m/s² - ft/s²)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, 50 * ConstValues.Year);

            pManager[acceleration_index].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters of this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Load", "L", "The created load", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Vector3d orientation = Vector3d.Unset;
            double acceleration = 9806.65;
            double duration = 3;

            // The vector is passed to GravityVersor as given, without being unitized here.
            if (!DA.GetData(0, ref orientation)) return;

            //optional input
            if (DA.GetData(1, ref acceleration))
            {
                // Only the length unit changes and seconds stay: 9.81 m/s² becomes 9810 mm/s², and
                // 32.174 ft/s² becomes about 9806.6 mm/s².
                switch (UnitsComponent.GetCurrentSystem())
                {
                    case UnitsComponent.UnitsSystems.Metric:
                        acceleration = UnitsConvert.Convert(
                            acceleration,
                            UnitsConvert.LengthUnits.m,
                            UnitsConvert.LengthUnits.mm);
                        break;
                    case UnitsComponent.UnitsSystems.Imperial:
                        acceleration = UnitsConvert.Convert(
                            acceleration,
                            UnitsConvert.LengthUnits.ft,
                            UnitsConvert.LengthUnits.mm);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            if (!DA.GetData(2, ref duration)) return;
            // Durations above the 50-year limit are clamped rather than rejected.
            if (duration > ConstValues.DurationLimit50Years)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }

            // Every self-weight load gets the case name "Self Weight", and combinations match
            // loads by that name.
            GravityLoad gravityLoad = new()
            {
                LoadCase = new Galreren.Model.LoadCases.LoadCase("Self Weight", Galreren.Model.LoadCases.LoadCase.LoadCaseTypes.SelfWeight),
                GravityVersor = new Galreren.Geometry.Vector3d(orientation.X, orientation.Y, orientation.Z),
                Acceleration = acceleration
            };
            gravityLoad.LoadCase.LoadDuration = duration;

            DA.SetData(0, new GH_ObjectWrapper(gravityLoad));
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels. Use null if you do not wish to specify an icon.
        /// </summary>
        protected override Bitmap Icon => Resources.Resources.WeightIcon;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("d7d0441e-6dac-4d59-bace-c8c984344aa5");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
