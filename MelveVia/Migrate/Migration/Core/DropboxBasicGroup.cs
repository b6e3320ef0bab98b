/*
 * Holds the Dropbox group fields the migration uses: its id, its member folder id, and whether the
 * group is system managed.
 */
namespace MelveVia.Migrate.Migration.Core;

public class DropboxBasicGroup
{
    private bool _isSystemManaged;
    private string _memberFolderId;
    private string _id;

    public DropboxBasicGroup()
    {
    }

    public bool IsSystemManaged { get => _isSystemManaged; set => _isSystemManaged = value; }
    public string MemberFolderId { get => _memberFolderId; set => _memberFolderId = value; }
    public string Id { get => _id; set => _id = value; }
}
