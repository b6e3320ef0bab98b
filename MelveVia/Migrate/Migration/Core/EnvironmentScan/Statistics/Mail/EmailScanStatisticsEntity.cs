/*
 * Holds per-user mailbox scan totals as an InternalBase entity, created with the user id passed to
 * the base and the entity's own id stored in Id. Each property is a plain stored value with no
 * checks, so the totals and dates hold whatever the scan writes.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;

public class EmailScanStatisticsEntity : InternalBase
{
    public EmailScanStatisticsEntity() { }

    public EmailScanStatisticsEntity(Configuration configuration, string id, string userId, IDbAccess? dbAccess = null)
        : base(configuration, userId, dbAccess)
    {
        this.Id = id;
    }

    private long totalEmails;
    private long archived;
    private long encrypted;
    /// <summary>
    /// OldestItem and NewestItem are nullable, so a mailbox with no dated items can stay null
    /// instead of showing a sentinel date. Nothing enforces OldestItem being earlier than
    /// NewestItem.
    /// </summary>
    private DateTime? oldestItem;
    private DateTime? newestItem;
    /// <summary>
    /// TotalSize and AttachmentsSize are separate stored values; the code neither derives one from
    /// the other nor caps one by the other.
    /// </summary>
    private long totalSize;
    private long attachmentsSize;
    private long multipleLabelsOrFolders;
    /// <summary>
    /// MailboxType stays null until set, while HasArchiveMailbox defaults to false.
    /// </summary>
    private string mailboxType;
    private bool hasArchiveMailbox;

    public long TotalEmails
    {
        get => this.totalEmails;
        set => this.totalEmails = value;
    }

    public long Archived
    {
        get => this.archived;
        set => this.archived = value;
    }

    public long Encrypted
    {
        get => this.encrypted;
        set => this.encrypted = value;
    }

    public DateTime? OldestItem
    {
        get => this.oldestItem;
        set => this.oldestItem = value;
    }

    public DateTime? NewestItem
    {
        get => this.newestItem;
        set => this.newestItem = value;
    }

    public long TotalSize
    {
        get => totalSize;
        set => totalSize = value;
    }

    public long AttachmentsSize
    {
        get => attachmentsSize;
        set => attachmentsSize = value;
    }

    public long MultipleLabelsOrFolders
    {
        get => multipleLabelsOrFolders;
        set => multipleLabelsOrFolders = value;
    }

    public string MailboxType
    {
        get => mailboxType;
        set => mailboxType = value;
    }

    public bool HasArchiveMailbox
    {
        get => hasArchiveMailbox;
        set => hasArchiveMailbox = value;
    }
}
