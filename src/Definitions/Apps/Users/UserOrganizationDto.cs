/*
 * Links a user to an organization with a role, an admin flag and an active flag that defaults to
 * true.
 */
namespace GlassHopper.Definitions.Apps.Users;

public class UserOrganizationDto
{
    public OrganizationDto Organization { get; set; }

    public ApplicationRoleDto Role { get; set; }

    public bool IsAdmin { get; set; }

    public bool IsActive { get; set; } = true;
}
