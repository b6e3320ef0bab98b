/*
 * Holds the Dropbox team member fields the migration uses: the member id, the member folder id,
 * and the admin flag.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class DropboxBasicUser
{
    private bool _isAdmin;
    private string _memberFolderId;
    private string _teamMemberId;

    public bool IsAdmin { get => _isAdmin; set => _isAdmin = value; }
    public string MemberFolderId { get => _memberFolderId; set => _memberFolderId = value; }
    public string TeamMemberId { get => _teamMemberId; set => _teamMemberId = value; }

    /// <summary>
    /// Serializes to JSON, leaving out null properties and skipping reference loops. For example,
    /// an admin with both ids null gives {"IsAdmin":true}; the bool is always written.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        });
    }
}
