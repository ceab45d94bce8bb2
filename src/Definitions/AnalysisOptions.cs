/*
 * Holds analysis settings with their defaults: metric units, nominal thicknesses, the Viridis
 * colour map and a 20 mm deflection limit.
 */
using GlassHopper.Components;

namespace GlassHopper.Definitions
{
    public class AnalysisOptions
    {
        public UnitsComponent.UnitsSystems UnitsSystem { get; set; } = UnitsComponent.UnitsSystems.Metric;
        public TypeOfThicknesses TypeOfThickness { get; set; } = TypeOfThicknesses.Nominal;
        public MeshColorMapComponent.ColorMapTheme ResultsColorMap { get; set; } = MeshColorMapComponent.ColorMapTheme.Viridis;
        /// <summary>
        /// Deflection limit (mm).
        /// </summary>
        public float DeflectionLimit { get; set; } = 20.0f;
    }
}
