/*
 * Newtonsoft converters that write displacement and stress results as compact JSON arrays and read
 * them back. Reading creates the concrete type being deserialized through Activator and fills its
 * components from the array in a fixed order, so writing and reading have to keep the same
 * component order.
 */
using Galreren.Model.Results;
using Newtonsoft.Json;

namespace Galreren.Model.JsonConverter;

/// <summary>Writes a displacement as [D1, D2, D3].</summary>
public class ResultDisplacementJsonConverter<T> : Newtonsoft.Json.JsonConverter
{
    /// <summary>
    /// IsAssignableFrom also matches derived result types such as the float displacement class.
    /// </summary>
    public override bool CanConvert(Type objectType) => typeof(ResultDisplacement<T>).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var d = (ResultDisplacement<T>)value;
        serializer.Serialize(writer, new[] { d.D1, d.D2, d.D3 });
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A JSON null gives null instead of an instance.
        if (reader.TokenType == JsonToken.Null) return null;
        // The array must have at least three entries, or the indexing below throws. Entries beyond
        // the third are ignored.
        var a = serializer.Deserialize<T[]>(reader);
        // objectType is the concrete type requested by the serializer, so it needs a public
        // parameterless constructor.
        var d = (ResultDisplacement<T>)Activator.CreateInstance(objectType);
        (d.D1, d.D2, d.D3) = (a[0], a[1], a[2]);
        return d;
    }
}

/// <summary>Writes a tensor as [Sxx, Syy, Szz, Sxy, Syz, Sxz].</summary>
public class ResultTensor3DJsonConverter<T> : Newtonsoft.Json.JsonConverter
{
    public override bool CanConvert(Type objectType) => typeof(ResultTensor3D<T>).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var s = (ResultTensor3D<T>)value;
        serializer.Serialize(writer, new[] { s.Sxx, s.Syy, s.Szz, s.Sxy, s.Syz, s.Sxz });
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) return null;
        // At least six entries are needed, in the order Sxx, Syy, Szz, Sxy, Syz, Sxz, matching
        // WriteJson.
        var a = serializer.Deserialize<T[]>(reader);
        var s = (ResultTensor3D<T>)Activator.CreateInstance(objectType);
        (s.Sxx, s.Syy, s.Szz, s.Sxy, s.Syz, s.Sxz) = (a[0], a[1], a[2], a[3], a[4], a[5]);
        return s;
    }
}
