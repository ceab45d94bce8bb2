/*
 * Fixed display names for load cases. Each value is const, so it is copied into any code that uses
 * it at compile time. Changing a value therefore requires rebuilding those callers.
 */
namespace GlassHopper.Definitions;

public class LaodCaseNames
{
    #region Load Name

    public const string SelfWeight = "Self Weight";
    public const string WindPressure = "Wind Pressure";
    public const string WindSuction = "Wind Suction";
    public const string Snow = "Snow";
    public const string Barrier = "Barrier";
    public const string PointLoad = "Point load";
    public const string TemperatureWinter = "Temperature Winter";
    public const string TemperatureSummer = "Temperature Summer";
    public const string AltitudeWinter = "Altitude Winter";
    public const string AltitudeSummer = "Altitude Summer";
    public const string PressureWinter = "Pressure Winter";
    public const string PressureSummer = "Pressure Summer";

    #endregion
}
