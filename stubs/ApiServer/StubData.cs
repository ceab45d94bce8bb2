// Stand-in for the vendor's web API: the data it holds, read from data.json (users, organizations, folders, materials, free plan).
using System.IO;
using GlassHopper.Definitions.Apps;
using GlassHopper.Definitions.Apps.Users;
using Galreren.Model.Materials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GlassHopper.Stubs;

public class StubData
{
    public List<StubUser> Users { get; set; } = new();
    public List<StubOrganization> Organizations { get; set; } = new();

    /// <summary>Kept in the shape the API answers (read by InterlayerMaterialFromDBComverter).</summary>
    public JArray Interlayers { get; set; } = new();
    public SiliconeMaterial[] Silicones { get; set; } = Array.Empty<SiliconeMaterial>();

    /// <summary>Limits of the unpaid plan: what api/organization/{id}/plan-limits answers.</summary>
    public PlanLimitsDto FreePlanLimits { get; set; } = new();

    public static StubData Load(string path) => JsonConvert.DeserializeObject<StubData>(File.ReadAllText(path));
}

public class StubUser
{
    public Guid Id { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public List<StubMembership> Organizations { get; set; } = new();
}

public class StubMembership
{
    public Guid OrganizationId { get; set; }
    public ApplicationRoleDto Role { get; set; }
    public bool IsAdmin { get; set; }
}

public class StubOrganization
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public List<StubFolder> Folders { get; set; } = new();

    public StubFolder Find(Guid id) => Walk(Folders, "").FirstOrDefault(f => f.Folder.Id == id).Folder;

    /// <summary>"Projects/Tower A" for the folder Tower A in Projects; null if it is not a folder of this organization.</summary>
    public string Path(Guid id) => Walk(Folders, "").FirstOrDefault(f => f.Folder.Id == id).Path;

    static IEnumerable<(StubFolder Folder, string Path)> Walk(List<StubFolder> folders, string parent) =>
        folders.SelectMany(f => new[] { (f, parent + f.Name) }.Concat(Walk(f.Children, parent + f.Name + "/")));
}

public class StubFolder
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public List<StubFolder> Children { get; set; } = new();
}
