/*
 * Holds string constants for special email labels used in imports to mail services. Every label
 * except Deleted starts with "__CM_" and ends with an underscore, while Deleted is the bare word
 * "DELETED" with neither.
 */
namespace MelveVia.Migrate.Migration.Backup.Utils;

/// <summary>
/// Defines the special labels for the emails for  imports to mail services.
/// </summary>
public static class SpecialEmailLabels
{
    public const string Inbox = "__CM_INBOX_";
    public const string Archive = "__CM_ARCHIVE_";
    public const string Vault = "__CM_VAULT_";
    public const string Sent = "__CM_SENT_";
    public const string Trash = "__CM_TRASH_";
    public const string Draft = "__CM_DRAFT_";
    public const string Read = "__CM_READ_";
    public const string Flagged = "__CM_FLAGGED_";
    public const string Chat = "__CM_CHAT_";
    public const string Important = "__CM_IMPORTANT_";
    public const string Spam = "__CM_SPAM_";
    public const string Task = "__CM_TASK_";
    public const string Deleted = "DELETED";
}
