/*
 * Describes one scanned mail folder for a user: its name plus three flags about its place and
 * kind. The second constructor hands userId and the optional dbAccess to InternalBase and stores
 * id in Id. The parameterless constructor leaves both unset.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;

public class EmailScanFolderEntity : InternalBase
{
    public EmailScanFolderEntity() { }

    public EmailScanFolderEntity(Configuration configuration, string id, string userId, IDbAccess? dbAccess = null) :
        base(configuration, userId, dbAccess)
    {
        this.Id = id;
    }

    private string name;
    /// <summary>
    /// The flags default to false, so an unset flag reads the same as a folder that is not under
    /// the inbox, not reserved or not shared.
    /// </summary>
    private bool isSubFolderOfInbox;
    private bool isReserved;
    private bool isShared;

    public string Name
    {
        get => this.name;
        set => this.name = value;
    }

    public bool IsSubFolderOfInbox
    {
        get => this.isSubFolderOfInbox;
        set => this.isSubFolderOfInbox = value;
    }

    public bool IsReserved
    {
        get => this.isReserved;
        set => this.isReserved = value;
    }

    public bool IsShared
    {
        get => this.isShared;
        set => this.isShared = value;
    }
}
