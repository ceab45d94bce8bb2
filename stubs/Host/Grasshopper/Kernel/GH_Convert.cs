// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: the data casts between parameters and GetData/SetData.
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Grasshopper's GH_Convert is a public class with many conversion methods; here it is internal
    /// and only supports parameter casting and type names.
    /// </summary>
    internal static class GH_Convert
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static string TypeName(object value) => value is IGH_Goo goo ? goo.TypeName : value.GetType().Name;

        /// <summary>Grasshopper-like cast: same type, goo CastTo/CastFrom (wrapping and unwrapping), numbers, text, booleans, geometry.</summary>
        internal static bool TryCast<T>(object source, out T target)
        {
            target = default;
            if (source is T same) { target = same; return true; }
            if (source == null) return false;
            var goo = source as IGH_Goo;
            if (goo != null && goo.CastTo(ref target)) return true;
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                var result = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (result.CastFrom(source) || (goo?.ScriptVariable() is object v && result.CastFrom(v))) { target = (T)result; return true; }
                return false;
            }
            if (Convert(source, typeof(T), out object converted)) { target = (T)converted; return true; }
            var inner = goo?.ScriptVariable();
            return inner != null && !ReferenceEquals(inner, source) && TryCast(inner, out target);
        }

        private static bool Convert(object s, Type t, out object r)
        {
            r = null;
            bool number = s is IConvertible c && c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal;
            bool whole = number && ((IConvertible)s).GetTypeCode() <= TypeCode.UInt64;
            if (t == typeof(string))
                r = s is IFormattable f ? f.ToString(null, Inv) : s.ToString();
            else if (t == typeof(double))
            {
                if (s is bool b) r = b ? 1.0 : 0.0;
                else if (ToDouble(s, number, out double d)) r = d;
            }
            else if (t == typeof(int))
            {
                if (whole) { try { r = System.Convert.ToInt32(s, Inv); } catch (OverflowException) { } }
                else if (s is bool b) r = b ? 1 : 0;
                else if (ToDouble(s, number, out double d) && d >= int.MinValue && d <= int.MaxValue)
                    r = (int)Math.Round(d, MidpointRounding.AwayFromZero);
            }
            else if (t == typeof(bool))
            {
                if (number) r = System.Convert.ToDouble(s, Inv) != 0;
                else if (s is string str)
                {
                    var low = str.Trim().ToLowerInvariant();
                    if (low == "true" || low == "yes" || low == "1") r = true;
                    else if (low == "false" || low == "no" || low == "0") r = false;
                }
            }
            else if (t == typeof(Point3d))
            {
                if (s is Point3f p) r = new Point3d(p.X, p.Y, p.Z);
                else if (s is Vector3d v) r = new Point3d(v.X, v.Y, v.Z);
            }
            else if (t == typeof(Vector3d))
            {
                if (s is Vector3f v) r = new Vector3d(v.X, v.Y, v.Z);
                else if (s is Point3d p) r = new Vector3d(p.X, p.Y, p.Z);
            }
            else if (s is Line line && t.IsAssignableFrom(typeof(LineCurve)))
                r = new LineCurve(line);
            else if (s is Polyline polyline && t.IsAssignableFrom(typeof(PolylineCurve)))
                r = new PolylineCurve(polyline);
            return r != null;
        }

        private static bool ToDouble(object s, bool number, out double d)
        {
            d = 0;
            if (number) { d = System.Convert.ToDouble(s, Inv); return true; }
            return s is string str && double.TryParse(str, NumberStyles.Float, Inv, out d);
        }
    }
}
