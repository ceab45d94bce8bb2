namespace GlassHopper.Properties
{
    public static class Settings
    {
        public const string GLASSOPPER_NAME = "GlassHopper";
    }
}
