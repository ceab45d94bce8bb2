/*
 * Organization record with an id and a company name.
 */
namespace GlassHopper.Definitions.Apps.Users;

public class OrganizationDto
{
    public Guid Id { get; set; }

    public string CompanyName { get; set; }
}
