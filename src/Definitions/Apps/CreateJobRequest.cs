/*
 * Request body for creating a job in an organization, with an optional description and folder.
 */
namespace GlassHopper.Definitions.Apps;

public class CreateJobRequest
{

    public Guid Id { get; set; }

    public Guid OrganizationId { get; set; }

    public string Name { get; set; }

    public string? Description { get; set; }

    public Guid? FolderId { get; set; }
}
