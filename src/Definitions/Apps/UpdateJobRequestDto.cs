/*
 * Request body for changing a job's name, description and folder.
 */
namespace GlassHopper.Definitions.Apps;

public class UpdateJobRequestDto
{

    public string Name { get; set; }

    public string? Description { get; set; }

    public Guid? FolderId { get; set; }
}
