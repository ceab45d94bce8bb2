/*
 * Identifies a job by its id alone. Equality, hashing and == all depend only on JobId, so two
 * references to the same job behave as equal keys and compare equal. The default comparer behind
 * == handles null on either side before Equals runs.
 */
namespace GlassHopper.Definitions;

public class GlassJobReference : IEquatable<GlassJobReference>
{
    public Guid JobId { get; set; }

    public override bool Equals(object obj)
    {
        return Equals(obj as GlassJobReference);
    }

    public bool Equals(GlassJobReference other)
    {
        return other != null &&
               JobId.Equals(other.JobId);
    }

    public override int GetHashCode()
    {
        var hashCode = -1630197643;
        hashCode = hashCode * -1521134295 + JobId.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(GlassJobReference left, GlassJobReference right)
    {
        return EqualityComparer<GlassJobReference>.Default.Equals(left, right);
    }

    public static bool operator !=(GlassJobReference left, GlassJobReference right)
    {
        return !(left == right);
    }

    public override string ToString()
    {
        return $"GlassJobReference - JobId:{JobId}";
    }
}
