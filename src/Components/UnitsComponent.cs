/*
 * Holds the choice between metric and imperial units and converts values entered by users into
 * fixed target units. Each solve of a Units component writes the chosen system into a static field
 * that GetCurrentSystem returns, so the last instance solved decides for every reader. More than
 * one instance in a document draws a warning. A solve also warns when the Rhino document's length
 * unit belongs to the other system. ConvertFromUI takes a value, its kind and a system, and
 * returns the value in a fixed unit for that kind.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using GlassHopper.Resources;

using Rhino;
using Galreren.Utilities.Units;

using System;
using System.Text.Json;
using System.Drawing;
using System.Linq;

namespace GlassHopper.Components
{
    public class UnitsComponent : GH_Component
    {
        /// <summary>
        /// Static, so shared by every instance; it stays Metric until a solve stores another value.
        /// </summary>
        private static UnitsSystems _systemOfUnits;

        public enum UnitsSystems { Metric, Imperial }
        public enum UnitsKinds { 
            Lenght, Force, Pressure, Stress, Stiffness, Temperature, Altitude, ForceOverLength, Displacement, Density, ThermalExpansion
        }
        /// <summary>
        /// Gets the units system to use in UI
        /// </summary>
        /// <returns>The current system of units</returns>
        public static UnitsSystems GetCurrentSystem()
        {
            return _systemOfUnits;
        }

        /// <summary>
        /// Get the corresponding Rhino default enum value based on Document Units
        /// </summary>
        /// <returns>The enum value of the Rhino default units</returns>
        public static UnitsConvert.LengthUnits CurrentDocumentLength()
        {
            // With no active document, and for any unit that cannot be matched, millimetres are
            // returned.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                return UnitsConvert.LengthUnits.mm;
            }
            switch (doc.ModelUnitSystem)
            {
                case Rhino.UnitSystem.Millimeters: return UnitsConvert.LengthUnits.mm;
                case Rhino.UnitSystem.Centimeters: return UnitsConvert.LengthUnits.cm;
                case Rhino.UnitSystem.Meters: return UnitsConvert.LengthUnits.m;
                case Rhino.UnitSystem.Inches: return UnitsConvert.LengthUnits.inch;
                case Rhino.UnitSystem.Feet: return UnitsConvert.LengthUnits.ft;
                default:
                    // Units other than the five above are matched by name; a name that is not in
                    // the table, such as "km", also falls back to millimetres.
                    string unitName = doc.GetUnitSystemName(true, true, true, true);
                    if (string.IsNullOrEmpty(unitName))
                    {
                        return UnitsConvert.LengthUnits.mm;
                    }
                    UnitsConvert.LengthUnits value;
                    switch (unitName)
                    {
                        case "mm": value = UnitsConvert.LengthUnits.mm; break;
                        case "cm": value = UnitsConvert.LengthUnits.cm; break;
                        case "m": value = UnitsConvert.LengthUnits.m; break;
                        case "in": value = UnitsConvert.LengthUnits.inch; break;
                        case "ft": value = UnitsConvert.LengthUnits.ft; break;
                        default: value = UnitsConvert.LengthUnits.mm; break;
                    }
                    return value;
            }
        }
        /// <summary>
        /// Counts the Units components in the owning document; an instance not yet in a document is
        /// skipped.
        /// </summary>
        private void CheckInstanceCount()
        {
            // Make sure there's only one instance in the file
            var doc = OnPingDocument();
            if (doc == null)
                return;

            var instanceCount = doc.Objects.OfType<UnitsComponent>().Count();

            if (instanceCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Warning: More than one instance of this component exists." +
                    " It is recommended to use only one instance per document to avoid unexpected behavior.");
            }
        }
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Checked on placement as well as on each solve, so an added copy warns at once.
            CheckInstanceCount();
        }

        /// <summary>
        /// Initializes a new instance of the UnitsComponent class.
        /// </summary>
        public UnitsComponent()
          : base("Units", "U",
              "Set the model units of the model. Same units of Rhino File will be used for component input if not otherwise specified.",
              "GlassHopper",
              GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STARTUP])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Units System", "U", 
                "You can choose between Metric and Imperial systems. The exact units depends on specific input. " +
                "After a units change use F5 to reload components data.",
                GH_ParamAccess.item, 0);

            Param_Integer param = pManager[0] as Param_Integer;
            param.AddNamedValue("Metric", (int)UnitsSystems.Metric);
            param.AddNamedValue("Imperial", (int)UnitsSystems.Imperial);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int unitsSystem = 0;

            // Without input data the solve stops before the stored system is changed.
            if (!DA.GetData(0, ref unitsSystem)) { return; }

            CheckInstanceCount();
            // The integer is cast without a range check; a value other than 0 or 1 is stored as it
            // is, and neither warning branch below runs.
            _systemOfUnits = (UnitsSystems)unitsSystem;

            bool showWarning = false;
            UnitsConvert.LengthUnits docLength = CurrentDocumentLength();
            // Metric warns for inch or foot documents; imperial warns for every other document
            // unit, including the millimetre fallback of CurrentDocumentLength.
            if (_systemOfUnits == UnitsSystems.Metric)
            {
                if (docLength == UnitsConvert.LengthUnits.inch ||
                    docLength == UnitsConvert.LengthUnits.ft)
                {
                    showWarning = true;
                }
            }
            else if (_systemOfUnits == UnitsSystems.Imperial)
            {
                if (docLength != UnitsConvert.LengthUnits.inch &&
                    docLength != UnitsConvert.LengthUnits.ft)
                {
                    showWarning = true;
                }
            }
            if (showWarning)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is a mismatch between Rhino document units and choosen units");
            }
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Resources.Resources.UnitSystemIcon;

        public override Guid ComponentGuid => new Guid("213b1f09-34a9-492e-be95-4663869dcc52");

        /// <summary>
        /// Returns 0 when the kind or the system matches no branch.
        /// </summary>
        public static double ConvertFromUI(double value, UnitsKinds kind, UnitsSystems system)
        {
            // Base values are M, MM, KPa and KN
            switch (kind)
            {
                case UnitsKinds.Lenght:
                    // Metric lengths are returned unchanged and imperial inches are converted to
                    // millimetres, so millimetres are the length target.
                    if (system == UnitsSystems.Metric) return value;
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value, 
                        UnitsConvert.LengthUnits.inch, UnitsConvert.LengthUnits.mm, 1);
                    break;
                case UnitsKinds.Force:
                    // Metric values are multiplied by 1000 and imperial kips are converted to
                    // newtons; e.g. a metric 5 becomes 5000.
                    if (system == UnitsSystems.Metric) return value * 1000;
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value,
                        UnitsConvert.ForceUnits.kip, UnitsConvert.ForceUnits.N, 1);
                    break;
                case UnitsKinds.Pressure:
                    // Both systems end in MPa: metric input from kPa, imperial input from psf.
                    if (system == UnitsSystems.Metric) return UnitsConvert.Convert(value, 
                        UnitsConvert.PressureUnits.kPa, UnitsConvert.PressureUnits.MPa, 1);
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value, 
                        UnitsConvert.PressureUnits.psf, UnitsConvert.PressureUnits.MPa, 1);
                    break;
                case UnitsKinds.Stress:
                    // Metric stress is returned unchanged and imperial psi is converted to MPa;
                    // stiffness below follows the same rule.
                    if (system == UnitsSystems.Metric) return value;
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value,
                        UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, 1);
                    break;
                case UnitsKinds.Stiffness:
                    if (system == UnitsSystems.Metric) return value;
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value,
                        UnitsConvert.PressureUnits.psi, UnitsConvert.PressureUnits.MPa, 1);
                    break;
                case UnitsKinds.Temperature:
                    // Temperatures end in Celsius; imperial input is taken as Fahrenheit.
                    if (system == UnitsSystems.Metric) return value;
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value,
                        UnitsConvert.TemperatureUnits.Fahrenheit, UnitsConvert.TemperatureUnits.Celsius);
                    break;
                case UnitsKinds.Altitude:
                    // Altitude is entered in metres or feet and ends in millimetres; e.g. a metric
                    // 2 gives 2000.
                    if (system == UnitsSystems.Metric) return UnitsConvert.Convert(value, 
                        UnitsConvert.LengthUnits.m, UnitsConvert.LengthUnits.mm, 1);
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value,
                        UnitsConvert.LengthUnits.ft, UnitsConvert.LengthUnits.mm, 1);
                    break;
                case UnitsKinds.ForceOverLength:
                    // Metric input is returned unchanged; imperial input is converted from lbmm to
                    // N_o_mm.
                    if (system == UnitsSystems.Metric) return value;
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value,
                        UnitsConvert.ForceOverLengthUnits.lbmm, UnitsConvert.ForceOverLengthUnits.N_o_mm, 1);
                    break;
                case UnitsKinds.Displacement:
                    if (system == UnitsSystems.Metric) return value;
                    else if (system == UnitsSystems.Imperial) return UnitsConvert.Convert(value,
                        UnitsConvert.LengthUnits.inch, UnitsConvert.LengthUnits.mm, 1);
                    break;
                case UnitsKinds.Density:
                    // Metric input is scaled by 1e-6. In imperial, 1 lb/ft^3 gives
                    // 1.60184633739601e-05, which is 16.0184633739601 kg/m^3 scaled by the same
                    // 1e-6.
                    if (system == UnitsSystems.Metric) // kg * 10^-6 to t * 10^-9
                        return value * 1e-6;
                    else if (system == UnitsSystems.Imperial) // lb/ft^3 to kg/m^3, then scaled as metric
                        return value * 1.60184633739601e-05;
                    break;
                case UnitsKinds.ThermalExpansion:
                    // An imperial coefficient per degree Fahrenheit is multiplied by 1.8 to give
                    // one per degree Celsius; e.g. 6.5e-6 becomes 1.17e-5.
                    if (system == UnitsSystems.Metric) return value;
                    else if (system == UnitsSystems.Imperial) return value * 1.8;
                    break;
                default:
                    break;
            }

            return 0;
        }
    }
}
