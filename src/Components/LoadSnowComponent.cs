using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Helpers;
using GlassHopper.Resources;
using Galreren.Model.FiniteElementAnalysis;
using Galreren.Model.Loads;
using Rhino.Geometry;
using System;
using System.Drawing;
using Galreren.Utilities.Units;


namespace GlassHopper.Components
{
    /// <summary>
    /// Component for snow load definition.
    /// </summary>
    public class LoadSnowComponent : GH_Component
    {
        /// <summary>
        /// Initializes the Snow Component.
        /// </summary>
        public LoadSnowComponent()
            : base("Snow Load", "LS",
                  "Creates a load for snow case",
                  "GlassHopper",
                  GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Default points along negative Z, so an unconnected orientation loads the glass
            // downward.
            pManager.AddVectorParameter("Orientation", "O", "Direction of load pressure", GH_ParamAccess.item, Rhino.Geometry.Vector3d.ZAxis * -1);
            pManager.AddNumberParameter("Value", "V", "Value of the load pressure (kPa - psf)", GH_ParamAccess.item);
            // Default is 21 days, in seconds, built from ConstValues.Day.
            pManager.AddNumberParameter("Duration", "D", "Load duration (Seconds s)", GH_ParamAccess.item, 21 * ConstValues.Day);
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
            double projectedValue = default;
            double duration = 3;

            // Orientation and value must both be present; if either is missing the solve stops and
            // no load is output.
            if (!DA.GetData(0, ref orientation)) return;
            if (!DA.GetData(1, ref projectedValue)) return;

            //optional input
            if (!DA.GetData(2, ref duration)) return;
            // A duration over the 50-year limit is clamped, not rejected, and the warning reports
            // that the clamped value was used.
            if (duration > ConstValues.DurationLimit50Years)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Duration max value is 50 years. Parameter value set to 315360000.0 for the component execution.");
                duration = ConstValues.DurationLimit50Years;
            }

            // Input is kPa in Metric or psf in Imperial and is always stored in MPa, e.g. 1.5 kPa
            // becomes 0.0015 MPa.
            switch (UnitsComponent.GetCurrentSystem())
            {
                case UnitsComponent.UnitsSystems.Metric:
                    projectedValue = UnitsConvert.Convert(
                        projectedValue,
                        UnitsConvert.PressureUnits.kPa,
                        UnitsConvert.PressureUnits.MPa);
                    break;
                case UnitsComponent.UnitsSystems.Imperial:
                    projectedValue = UnitsConvert.Convert(
                        projectedValue,
                        UnitsConvert.PressureUnits.psf,
                        UnitsConvert.PressureUnits.MPa);
                    break;
                default:
                    // Any other unit system throws, which shows as a component error.
                    throw new NotImplementedException();
            }

            // The orientation is copied component by component into the Galreren vector as given,
            // without normalizing it.
            ProjectedLoad projectedLoad = new()
            {
                LoadCase = new Galreren.Model.LoadCases.LoadCase("Snow", Galreren.Model.LoadCases.LoadCase.LoadCaseTypes.Snow),
                GravityVersor = new Galreren.Geometry.Vector3d(orientation.X, orientation.Y, orientation.Z),
                P = projectedValue
            };
            // Duration is set on the load case after construction because the LoadCase constructor
            // here takes only a name and a type.
            projectedLoad.LoadCase.LoadDuration = duration;

            DA.SetData(0, new GH_ObjectWrapper(projectedLoad));
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels. Use null if you do not wish to specify an icon.
        /// </summary>
        protected override Bitmap Icon => Resources.Resources.SnowIcon;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("d9760b0a-75e7-4344-a5e6-ec2aa8b7843e");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
