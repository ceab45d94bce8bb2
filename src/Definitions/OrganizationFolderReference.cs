/*
 * Identifies an organization folder by id and name. The folder listing component creates one per
 * folder it reads.
 */
namespace GlassHopper.Definitions;
public class OrganizationFolderReference : IEquatable<OrganizationFolderReference>
{
    public Guid FolderId { get; set; }

    public string Name { get; set; }

    public OrganizationFolderReference(Guid folderId, string name)
    {
        FolderId = folderId;
        Name = name;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as OrganizationFolderReference);
    }

    public bool Equals(OrganizationFolderReference other)
    {
        // References are equal when both the id and the name match, with the names compared
        // case-sensitively. The same instance returns true at once.
        return ReferenceEquals(this, other) || (other != null &&
               FolderId.Equals(other.FolderId) &&
               Name == other.Name);
    }

    public override int GetHashCode()
    {
        var hashCode = -1630197643;
        hashCode = hashCode * -1521134295 + FolderId.GetHashCode();
        // The hash uses both fields so it stays consistent with Equals.
        hashCode = hashCode * -1521134295 + Name.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(OrganizationFolderReference left, OrganizationFolderReference right)
    {
        return EqualityComparer<OrganizationFolderReference>.Default.Equals(left, right);
    }

    public static bool operator !=(OrganizationFolderReference left, OrganizationFolderReference right)
    {
        return !(left == right);
    }

    public override string ToString()
    {
        return "Folder: " + Name;
    }
}
