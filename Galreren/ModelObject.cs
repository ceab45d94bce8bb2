using Newtonsoft.Json;

namespace Galreren.Model;

/// <summary>Base of the model objects: they travel as Newtonsoft JSON with TypeNameHandling.Auto.</summary>
public abstract class ModelObject
{
    static readonly JsonSerializerSettings Settings = new() { TypeNameHandling = TypeNameHandling.Auto };

    /// <summary>Deep copy, made through the wire format.</summary>
    public virtual object Clone() =>
        JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this, Settings), GetType(), Settings);
}
