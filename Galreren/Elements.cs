/*
 * A model node: a position in space with an optional name, both set through the JSON constructor.
 */
using Galreren.Geometry;
using Newtonsoft.Json;

namespace Galreren.Model.Elements;

public class NodeElement
{
    [JsonConstructor]
    public NodeElement(Point3d position, string name = null) => (Position, Name) = (position, name);

    public Point3d Position { get; set; }
    public string Name { get; set; }
}
