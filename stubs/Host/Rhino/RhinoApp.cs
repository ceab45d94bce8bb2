// Plain stand-in for the host (RhinoCommon application layer), written from GlassHopper's calls.
using System.Drawing;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>
    /// Application, document and display types reduced to the calls used; UnitSystem omits several
    /// Rhino units, such as Nanometers.
    /// </summary>
    public enum UnitSystem
    {
        None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5,
        Inches = 8, Feet = 9, Miles = 10, CustomUnits = 11, Decimeters = 14, Yards = 19
    }

    public static class RhinoApp
    {
        public static event EventHandler Closing;

        /// <summary>Raises Closing, as Rhino does when it shuts down.</summary>
        public static void RaiseClosing() => Closing?.Invoke(null, EventArgs.Empty);

        /// <summary>
        /// Prints to the console, where Rhino writes to its command-line history.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);
    }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;

        public string GetUnitSystemName(bool modelUnits, bool capitalize, bool singular, bool abbreviate)
        {
            // modelUnits is ignored here; Rhino gives page units when it is false.
            var units = ModelUnitSystem;
            string name = abbreviate
                ? units switch
                {
                    UnitSystem.Microns => "um", UnitSystem.Millimeters => "mm", UnitSystem.Centimeters => "cm", UnitSystem.Decimeters => "dm",
                    UnitSystem.Meters => "m", UnitSystem.Kilometers => "km", UnitSystem.Inches => "in", UnitSystem.Feet => "ft",
                    UnitSystem.Yards => "yd", UnitSystem.Miles => "mi", _ => ""
                }
                : units == UnitSystem.None || units == UnitSystem.CustomUnits ? "" : units.ToString().ToLowerInvariant();
            if (!abbreviate && singular) name = name == "inches" ? "inch" : name == "feet" ? "foot" : name.TrimEnd('s');
            return capitalize && name.Length > 0 ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
        }
    }
}

namespace Rhino.Display
{
    /// <summary>Draws nothing.</summary>
    public class DisplayPipeline
    {
        public void DrawArrow(Line line, Color color) { }
        public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) { }
    }

    public class RhinoViewport
    {
        public Point3d CameraLocation { get; set; }
        public Vector3d CameraDirection { get; set; }
    }
}

namespace Rhino.DocObjects.Custom { internal static class Placeholder { } }
namespace Rhino.FileIO { internal static class Placeholder { } }
