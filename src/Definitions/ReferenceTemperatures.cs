/*
 * Three reference temperatures, for winter, summer and no season, with defaults of 10, 35 and 20.
 */
using GlassHopper.Components;

namespace GlassHopper.Definitions;
public class ReferenceTemperatures
{
    public float WinterTemperature { get; set; }

    public float SummerTemperature { get; set; }

    public float NoSeasonTemperature { get; set; }

    public ReferenceTemperatures()
    {
        WinterTemperature = 10.0f;
        SummerTemperature = 35.0f;
        NoSeasonTemperature = 20.0f;
    }

    /// <summary>
    /// The doubles are narrowed to float, so values are rounded to float precision.
    /// </summary>
    public ReferenceTemperatures(double winterTemperature, double summerTemperature, double noSeasonTemperature)
    {
        WinterTemperature = (float)winterTemperature;
        SummerTemperature = (float)summerTemperature;
        NoSeasonTemperature = (float)noSeasonTemperature;
    }

    public override string ToString()
    {
        var units = "°C"; // the values are converted to °C on input
        return $"Reference temperatures\nWinter: {WinterTemperature} {units}\nSummer: {SummerTemperature} {units}\nNo season: {NoSeasonTemperature} {units}";
    }
}
