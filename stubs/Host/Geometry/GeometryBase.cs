// Plain stand-in for RhinoCommon geometry (geometry base, morphs, point object, component index), written from GlassHopper's calls.
namespace Rhino.Geometry;

public abstract class GeometryBase
{
    /// <summary>Moves every defining point through f (transforms and morphs).</summary>
    internal abstract void Map(Func<Point3d, Point3d> f);

    /// <summary>Points whose box bounds the geometry.</summary>
    internal abstract IEnumerable<Point3d> BoxPoints { get; }

    public abstract GeometryBase Duplicate();
    public virtual bool IsValid => BoxPoints.Any();

    public bool Transform(Transform xform)
    {
        Map(xform.Apply);
        return true;
    }

    public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
    /// <summary>
    /// The accurate flag is ignored here, so both values give the box of the defining points,
    /// unlike RhinoCommon, where false may return a looser, faster box.
    /// </summary>
    public BoundingBox GetBoundingBox(bool accurate) => new(BoxPoints);
}

public abstract class SpaceMorph
{
    public abstract Point3d MorphPoint(Point3d point);

    public bool Morph(GeometryBase geometry)
    {
        if (geometry == null) return false;
        geometry.Map(MorphPoint);
        return true;
    }
}

/// <summary>A point object (Rhino.Geometry.Point).</summary>
public class Point : GeometryBase
{
    public Point(Point3d location) { Location = location; }

    public Point3d Location { get; set; }

    internal override void Map(Func<Point3d, Point3d> f) => Location = f(Location);
    internal override IEnumerable<Point3d> BoxPoints => new[] { Location };
    public override GeometryBase Duplicate() => new Point(Location);
}

public enum ComponentIndexType
{
    InvalidType = 0,
    BrepVertex = 1,
    BrepEdge = 2,
    BrepFace = 3,
    BrepTrim = 4,
    BrepLoop = 5,
    MeshVertex = 11,
    MeshFace = 13,
}

public struct ComponentIndex
{
    public ComponentIndex(ComponentIndexType type, int index) { ComponentIndexType = type; Index = index; }

    public ComponentIndexType ComponentIndexType { get; }
    public int Index { get; }
    public static ComponentIndex Unset => new(ComponentIndexType.InvalidType, -1);
}
