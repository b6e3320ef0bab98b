/*
 * Declares the chat operations used in migration: listing spaces and their messages and members,
 * creating spaces, memberships, messages and reactions, uploading and downloading attachments, and
 * finalizing an import-mode space.
 */
using Google.Apis.HangoutsChat.v1.Data;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Google.HangoutApi
{
    public interface IGoogleHangoutsServiceWrapper
    {
        List<Space> GetSpaces();

        /// <summary>
        /// Messages are read in pages of 1000 by default, ordered by the orderby string, which
        /// defaults to newest creation time first.
        /// </summary>
        IEnumerable<Message> GetSpaceMessages(string spaceName, int pageSize = 1000, string orderby = "createTime DESC");

        List<Membership> GetSpaceMembers(string spaceName);

        Space CreateSpace(Space body);

        Space SetupSpace(Space space, List<Membership> memberships);

        Membership AddSpaceMember(string spaceName, Membership membership);

        List<Membership> AddSpaceMemberships(string spaceName, List<Membership> membership);

        Message CreateSpaceMessage(Message message, string spaceName);

        Task<string> FinalizeImportModeSpace(string spaceName);

        Message CreateSpaceMessageWithMetadata(Message message, string spaceName, string metadata, bool isReply = false);

        Reaction CreateSpaceMessageReaction(Reaction reaction, string messageId);

        Space GetSpace(string spaceName);

        Task<AttachmentDataRef> UploadAttachment(string fileName, string spaceName, Stream stream, string contentType);

        /// <summary>
        /// Takes the other user's email rather than a space name.
        /// </summary>
        Space FindDirectMessageSpaceWithUser(string userEmail);

        Task<Stream> DownloadAttachment(string resourceName);

        Message GetSpaceMessageByMetadata(string spaceName, string metadata);
    }
}
