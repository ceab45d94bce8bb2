/*
 * Lists the colour map choices for results; AnalysisOptions defaults to Viridis.
 */
namespace GlassHopper.Components
{
    public class MeshColorMapComponent
    {
        public enum ColorMapTheme
        {
            Viridis,
            Inferno,
            Magma,
            Plasma,
            Rainbow
        }
    }
}
