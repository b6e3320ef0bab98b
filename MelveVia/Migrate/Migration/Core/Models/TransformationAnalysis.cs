/*
 * Holds the result of deciding whether a transformation is needed: a flag, a reason, lists of
 * removed, downgraded and added members and groups, and string-to-int maps kept alongside them.
 * ToString renders the whole object as JSON through Newtonsoft.Json.
 */
namespace MelveVia.Migrate.Migration.Core.Models;

public class TransformationAnalysis
{
    public bool RequiresTransformation { get; set; }
    public string Reason { get; set; } = string.Empty;

    public List<string> RemovedMembers { get; set; } = [];

    public List<string> DowngradedRoleMembers { get; set; } = [];

    public string ParentUniqueId { get; set; } = string.Empty;

    public Dictionary<string, int> RemovedMemberRoles { get; set; } = [];
    public Dictionary<string, int> RemovedMemberPrincipalTypes { get; set; } = [];

    public List<string> RemovedGroups { get; set; } = [];
    public List<string> DowngradedRoleGroups { get; set; } = [];

    public Dictionary<string, int> RemovedGroupRoles { get; set; } = [];

    public List<string> AddedMembers { get; set; } = [];
    public List<string> AddedGroups { get; set; } = [];
    public Dictionary<string, int> AddedMemberRoles { get; set; } = [];
    public Dictionary<string, int> AddedGroupRoles { get; set; } = [];


    /// <summary>
    /// Serializes every public property, so properties added later show up in the output without
    /// changes here.
    /// </summary>
    public override string ToString()
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }

}
