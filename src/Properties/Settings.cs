/*
 * Defines the constant name string "GlassHopper".
 */
namespace GlassHopper.Properties
{
    public static class Settings
    {
        public const string GLASSHOPPER_NAME = "GlassHopper";
    }
}
