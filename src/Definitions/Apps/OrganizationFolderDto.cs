/*
 * Folder record read from the folder listing's JSON; the shown code uses only its Id and Name.
 */
namespace GlassHopper.Definitions.Apps;

public class OrganizationFolderDto
{
    public Guid Id { get; set; }

    public Guid OrganizationId { get; set; }

    public Guid? ParentId { get; set; }

    public OrganizationFolderDto? Parent { get; set; }

    public ICollection<OrganizationFolderDto> ChildrernFolders { get; set; } = new List<OrganizationFolderDto>();

    public string Name { get; set; }

}
