/*
 * A year counts 365 days, so DurationLimit50Years is 1,576,800,000 seconds.
 */
namespace GlassHopper.Helpers
{
    /// <summary>
    /// Durations in seconds.
    /// </summary>
    public static class ConstValues
    {
        public const double Day = 86400.0;
        public const double Year = 365.0 * Day;
        public const double DurationLimit50Years = 50.0 * Year;
    }
}
