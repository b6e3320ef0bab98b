/*
 * Wraps Google Chat API calls behind one contract: listing, searching, creating, updating and
 * deleting spaces; adding, patching and removing members; posting messages, messages with metadata
 * and reactions; moving attachments; and listing, reading and creating custom emoji. IsAdmin,
 * IsBot and UserEmail expose the identity the wrapper acts under. Finalizing an import-mode space
 * and uploading or downloading attachments return tasks, and every other call is synchronous.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.HangoutsChat.v1.Data;

namespace MelveVia.Migrate.Migration.Google.HangoutsApi;

public interface IGoogleHangoutsServiceWrapper
{
    bool IsAdmin { get; }

    bool IsBot { get; }

    string UserEmail { get; }

    List<Space> GetSpaces();

    /// <summary>
    /// Fills the caller's dictionary instead of returning a list; by default it requests pages of
    /// 1000 ordered by createTime, newest first.
    /// </summary>
    void GetSpaceMessages(string spaceName, IDictionary<string, Message> messages, string filter = null, int pageSize = 1000, string orderBy = "createTime DESC");

    List<Membership> GetSpaceMembers(string spaceName, string query = null);

    Space CreateSpace(Space body);

    /// <summary>
    /// Takes the space together with its memberships, so both can be set up in one call, unlike
    /// CreateSpace followed by AddSpaceMember.
    /// </summary>
    Space SetupSpace(Space space, List<Membership> memberships);

    Membership AddSpaceMember(string spaceName, Membership membership);

    /// <summary>
    /// The notification type defaults to None, which the enum also names Default.
    /// </summary>
    Message CreateSpaceMessage(Message message, string spaceName, ChatNotificationType notificationType = ChatNotificationType.None);

    Task<string> FinalizeImportModeSpace(string spaceName);

    /// <summary>
    /// isReply defaults to false, so a message is posted as a new message unless the caller marks
    /// it as a reply.
    /// </summary>
    Message CreateSpaceMessageWithMetadata(Message message, string spaceName, string metadata, bool isReply = false, ChatNotificationType notificationType = ChatNotificationType.None);

    Reaction CreateSpaceMessageReaction(Reaction reaction, string messageId);

    Space GetSpace(string spaceName, bool useAdminAccess = false);

    Task<AttachmentDataRef> UploadAttachment(string fileName, string spaceName, Stream stream, string contentType);

    Task<Stream> DownloadAttachment(string resourceName);

    List<Space> Search(string query, int pageSize = -1, bool isTestConnection = false);

    List<Reaction> GetMessageReactions(string parent);

    List<CustomEmoji> ListCustomEmojis();

    CustomEmoji GetCustomEmoji(string emojiName);

    CustomEmoji CreateEmoji(CustomEmoji emoji);

    Membership RemoveSpaceMember(string spaceName, string memberName);

    Membership PatchSpaceMember(string spaceName, string memberName, Membership membership);

    /// <summary>
    /// updateMask is a string that the caller supplies, and it is passed along with the space body.
    /// </summary>
    Space UpdateSpace(string spaceName, Space space, string updateMask);

    /// <summary>
    /// Deletes the space with its messages and members.
    /// </summary>
    void DeleteSpace(string spaceName);
}
