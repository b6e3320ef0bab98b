/*
 * Gmail's built-in system label identifiers, each an upper-case string equal to its constant name.
 * Unlike user-created labels, these ids are fixed. The five CATEGORY_ values name the inbox tabs,
 * and UNREAD and STARRED mark a message's state rather than a folder.
 */
namespace MelveVia.Migrate.Migration.Core.Coop
{
    public static class GmailSystemLabels
    {
        public const string INBOX = "INBOX";
        public const string SENT = "SENT";
        public const string DRAFT = "DRAFT";
        public const string TRASH = "TRASH";
        public const string SPAM = "SPAM";
        public const string STARRED = "STARRED";
        public const string UNREAD = "UNREAD";
        public const string IMPORTANT = "IMPORTANT";
        public const string CHAT = "CHAT";
        public const string CATEGORY_PERSONAL = "CATEGORY_PERSONAL";
        public const string CATEGORY_SOCIAL = "CATEGORY_SOCIAL";
        public const string CATEGORY_PROMOTIONS = "CATEGORY_PROMOTIONS";
        public const string CATEGORY_UPDATES = "CATEGORY_UPDATES";
        public const string CATEGORY_FORUMS = "CATEGORY_FORUMS";
    }
}
