namespace MelveVia.Migrate.Migration.Core.EmailArchive;

/// <summary>
/// Well-known folder and label names of mail archives, and the names of the two kinds of
/// message in log texts.
/// </summary>
public static class StandardMessages
{
    public const string EMAIL = "email";
    public const string CHAT = "chat";

    public const string INBOX = "Inbox";
    public const string DRAFT = "Draft";
    public const string TRASH = "Deleted Items";

    public const string GOOGLE_LABEL_DRAFT = "Drafts";
    public const string GOOGLE_LABEL_SENT = "Sent";
    public const string GOOGLE_LABEL_STAR = "Starred";
    public const string GOOGLE_LABEL_TRASH = "Trash";
    public const string GOOGLE_LABEL_SPAM = "Spam";
    public const string GOOGLE_LABEL_UNREAD = "Unread";
    public const string GOOGLE_FOLDER_SPAM = "Spam";
}
