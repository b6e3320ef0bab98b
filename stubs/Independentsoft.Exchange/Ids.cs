// Stand-in for the identifiers and mailbox types of Independentsoft.Exchange (an Exchange Web
// Services client), which no registry serves. Written from the calls this product's code makes.
namespace Independentsoft.Exchange
{
    /// <summary>
    /// Ids, mailboxes and users here are plain holders: each constructor only stores its arguments,
    /// and nothing is checked or looked up. The ids the stub's Service uses are built locally as
    /// Base64 text, whereas the library receives its ids from an Exchange server.
    /// </summary>
    public class FolderId
    {
        public FolderId()
        {
        }

        public FolderId(string id)
        {
            Id = id;
        }

        public FolderId(string id, string changeKey)
        {
            Id = id;
            ChangeKey = changeKey;
        }

        public string Id { get; set; }

        public string ChangeKey { get; set; }

        public override string ToString() => Id;
    }

    /// <summary>A well-known folder of a mailbox (the impersonated one when no mailbox is given).</summary>
    public class StandardFolderId : FolderId
    {
        public StandardFolderId()
        {
        }

        public StandardFolderId(StandardFolder folder)
        {
            Folder = folder;
        }

        public StandardFolderId(StandardFolder folder, Mailbox mailbox)
        {
            Folder = folder;
            Mailbox = mailbox;
        }

        public StandardFolder Folder { get; set; }

        public Mailbox Mailbox { get; set; }

        public override string ToString() => Id ?? Folder.ToString();
    }

    public class ItemId
    {
        public ItemId()
        {
        }

        public ItemId(string id)
        {
            Id = id;
        }

        public ItemId(string id, string changeKey)
        {
            Id = id;
            ChangeKey = changeKey;
        }

        public string Id { get; set; }

        public string ChangeKey { get; set; }

        public override string ToString() => Id;
    }

    /// <summary>One occurrence (1-based Index) of a recurring item.</summary>
    public class OccurrenceItemId : ItemId
    {
        public OccurrenceItemId(string recurringMasterId, string changeKey) : base(recurringMasterId, changeKey)
        {
        }

        public int Index { get; set; }
    }

    public class AttachmentId
    {
        public AttachmentId()
        {
        }

        public AttachmentId(string id)
        {
            Id = id;
        }

        public string Id { get; set; }
    }

    /// <summary>What an item says of one of its attachments.</summary>
    public class AttachmentInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        public bool IsInline { get; set; }
    }

    public class Mailbox
    {
        public Mailbox()
        {
        }

        public Mailbox(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public Mailbox(string emailAddress, string name)
        {
            EmailAddress = emailAddress;
            Name = name;
        }

        public string EmailAddress { get; set; }

        public string Name { get; set; }

        public string RoutingType { get; set; } = "SMTP";

        public MailboxType Type { get; set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? EmailAddress : Name + " <" + EmailAddress + ">";
    }

    /// <summary>The user a request acts as.</summary>
    public class Identity
    {
        public Identity()
        {
        }

        public Identity(string primarySmtpAddress)
        {
            PrimarySmtpAddress = primarySmtpAddress;
        }

        public string PrimarySmtpAddress { get; set; }
    }

    public class UserId
    {
        public UserId()
        {
        }

        public UserId(string primarySmtpAddress)
        {
            PrimarySmtpAddress = primarySmtpAddress;
        }

        public string PrimarySmtpAddress { get; set; }
    }
}
