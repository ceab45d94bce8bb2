/*
 * Role record with an id and a name that defaults to empty.
 */
namespace GlassHopper.Definitions.Apps.Users;

public class ApplicationRoleDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
