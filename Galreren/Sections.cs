using Galreren.Model.Materials;
using Newtonsoft.Json;

namespace Galreren.Model.Sections.Glass;

/// <summary>A layer of the stratigraphy; thickness in mm.</summary>
public abstract class GlassLayer : ModelObject
{
    public string Name { get; set; } = "";
    public double Thickness { get; set; }
    public Material LayerMaterial { get; set; }
    public bool IsAirChamber => this is AirChamber;
}

public class MonolithicGlass : GlassLayer
{
    [JsonConstructor]
    MonolithicGlass() { }

    public MonolithicGlass(string name, double thickness, GlassMaterial material) => (Name, Thickness, LayerMaterial) = (name, thickness, material);
}

public class Interlayer : GlassLayer
{
    [JsonConstructor]
    Interlayer() { }

    public Interlayer(string name, double thickness, InterlayerMaterial material) => (Name, Thickness, LayerMaterial) = (name, thickness, material);
}

public class AirChamber : GlassLayer
{
    [JsonConstructor]
    AirChamber() { }

    public AirChamber(string name, double thickness, AirMaterial material) => (Name, Thickness, LayerMaterial) = (name, thickness, material);
}

/// <summary>The stratigraphy: layers in input order (index 0 = outside); packages are separated by air chambers.</summary>
public class GlassPlateProperty : ModelObject
{
    public GlassPlateProperty() { }

    public GlassPlateProperty(string name, List<GlassLayer> layers) => (Name, Layers) = (name, new List<GlassLayer>(layers));

    public string Name { get; set; } = "";
    public List<GlassLayer> Layers { get; set; } = new();

    public GlassLayer this[int index] => Layers[index];
    public int Count => Layers.Count;
    public int CountInterlayers => Layers.Count(l => l is Interlayer);
    public int CountAirChambers => Layers.Count(l => l.IsAirChamber);
    public int PackagesCount => CountAirChambers + 1;

    /// <summary>Indices (in <see cref="Layers"/>) of the interlayers, in order.</summary>
    public int[] IndicesInterlayers => Enumerable.Range(0, Count).Where(i => Layers[i] is Interlayer).ToArray();

    /// <summary>The i-th layer counting from the inside (the last one).</summary>
    public GlassLayer GetLayerFromInside(int i) => Layers[Count - 1 - i];
}
