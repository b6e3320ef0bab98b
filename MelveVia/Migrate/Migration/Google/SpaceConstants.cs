/*
 * Holds the shared constants for migrating chat spaces: Google Chat resource prefixes and list
 * filters, space and membership types and roles, names of Drive folders for migrated attachments,
 * and the user-facing texts recorded when items are skipped, rejected or truncated.
 */
namespace MelveVia.Migrate.Migration.Google
{
   public class SpaceConstants
    {
        public const string SPACES = "spaces/";
        /// <summary>
        /// Filter in the Google Chat list syntax that keeps only named spaces of the calling
        /// customer, so direct messages and group chats are left out.
        /// </summary>
        public const string CUSTOMER_CUSTOMERS_MY_CUSTOMER_AND_SPACE_TYPE_SPACE =
          "customer = \"customers/my_customer\" AND spaceType = \"SPACE\"";
        public const string PRIVATE_CHANNEL = "Private";
        /// <summary>
        /// The two owner constants differ only in letter case, so each must be used where that
        /// exact casing is expected.
        /// </summary>
        public const string PRIVATE_OWNER = "owner";
        public const string PUBLIC_OWNER = "OWNER";
        public const string ROOT = "root";
        public const string SRC = "src";
        public const string ITEM_ID = "itemid";
        public const string IMG = "img";
        public const string MESSAGE_ATTACHMENT = "Message Attachment";
        public const string DIRECT_MESSAGE = "DIRECT_MESSAGE";
        public const string GROUP_CHAT = "GROUP_CHAT";
        public const string SPACE = "SPACE";
        public const string ROLE_MANAGER = "ROLE_MANAGER";
        public const string DRIVE_FILE_CHAT_FOLDER = "Migrated Chat Attachments";
        public const string DRIVE_FILE_HOSTED_FOLDER = "Migrated Hosted Attachments";
        /// <summary>
        /// Format arguments: index 0 is the configured start date and index 1 the message date,
        /// each printed once as a date and once as a time.
        /// </summary>
        public const string MESSAGE_BEFORE_CHAT_MESSAGES_FROM_DATE_FILTER =
              "The message, dated {1:dd/MM/yyyy} at {1:HH:mm:ss}, cannot be imported as it is dated before the filter configured 'Migrate chat messages from' {0:dd/MM/yyyy} at {0:HH:mm:ss}.";
        /// <summary>
        /// Index 0 is the finalisation date and index 1 the message date, each printed as a date
        /// and as a time.
        /// </summary>
        public const string FINALISED_MESSAGE_BEFORE_FINALISED_DATE =
              "The space was finalised on {0:dd/MM/yyyy} at {0:HH:mm:ss}. The message, dated {1:dd/MM/yyyy} at {1:HH:mm:ss}, cannot be imported as it is dated before the finalisation date.";
        public const string APPEND_TITLE = "Space_Attachments";
        public const string EXTERNAL_ANONYMOUS_USER = "External/Anonymous User";
        public const string EXTERNAL_ANONYMOUS_GROUP = "External/Anonymous Group";
        public const string BOT = "Bot";
        public const string UPLOADED_CONTENT = "UPLOADED_CONTENT";
        public const string DRIVE_FILE = "DRIVE_FILE";
        public const string EMPTY_MESSAGE =
            "No content was found after parsing the message. The source item consisted only of HTML structure with no text, images, or attachments to process.";
        public const string YOU_CAN_ONLY_USE_THIS_METHOD_WITH_IMPORT_MODE_SPACES = "You can only use this method with import mode spaces.";
        public const string FAILED_TO_LOAD_MESSAGE = "Failed to load message from cache";
        public const string MUTEX_NAME_PREFIX_DOMAIN_SPACE_EMOJI_CACHE = "SpaceEmoji";
        public const string ATTACHMENTS_ARE_NOT_SUPPORTED_FOR_EXTERNAL_USERS = "Attachments are not supported for external users";
        public const string ATTACHMENTS_ARE_NOT_SUPPORTED_FOR_ANONYMOUS_USERS = "Attachments are not supported for anonymous users";
        public const string HUMAN_TYPE = "HUMAN";
        /// <summary>
        /// Formatted with a user id, e.g. 123 gives users/123.
        /// </summary>
        public const string MEMBER_NAME_FORMAT = "users/{0}";
        public const string MANAGER_ROLE = "ROLE_MANAGER";
        public const string MEMBER_ROLE = "ROLE_MEMBER";
        /// <summary>
        /// Length limit for a chat message; the two truncation texts that follow differ only in
        /// whether they mention a full copy on a shared drive.
        /// </summary>
        public const int MAX_CHAT_MESSAGE_LENGTH = 12000;
        public const string TRUNCATION_MESSAGE = "\n\n--- Message truncated due to length limit. Full message uploaded to shared drive ---";
        public const string TRUNCATION_MESSAGE_NO_DRIVE = "\n\n--- Message truncated due to length limit ---";
        public const string METADATA_IDENTIFIER = "MelveVia";
        public const string ATTACHMENTS_HEADER = "📎 *Attachments:*";
        public const string MISSING_ATTACHMENT = "Missing attachment";
        public const string MISSING_EXTERNAL_ATTACHMENT = "Missing external/anonymous attachment";
        public const string ATTACHMENT_SOURCE_TYPE_NOT_SUPPORTED = "Attachment source type not supported";
        public const string DOCUMENT_COULD_NOT_BE_FOUND_VIA_DOCUMENT_MAPPINGS = "Document could not be found via document mappings";
        /// <summary>
        /// Takes one format argument, placed after the colon.
        /// </summary>
        public const string SPACE_HAS_BEEN_FINALIZED_AND_BOT_CAN_NOT_BE_ADDED = "Space has been finalized and BOT can not be added by : {0}";
        public const string BOT_TYPE = "BOT";
        public const string USERS_APP = "users/app";
    }
}
