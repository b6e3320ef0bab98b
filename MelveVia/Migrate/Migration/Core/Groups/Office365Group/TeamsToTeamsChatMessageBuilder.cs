using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Groups.Office365Group;

/// <summary>
/// Converts an InternalChatMessage into a Graph ChatMessage that can be posted to the destination
/// chat.
/// </summary>
public class TeamsToTeamsChatMessageBuilder
{
    private static readonly Logger log = LogManager.GetLogger(nameof(TeamsToTeamsChatMessageBuilder));

    /// <summary>
    /// Using a provided userId, attempts to find the corresponding user account so that the ChatMessage can be
    /// migrated to the destination chat on behalf of the user.
    /// 
    /// If that user account is found then we only need to set the Id and the remaining properties can be copied over
    /// from the InternalChatMessage object.
    /// </summary>
    public static ChatMessage BuildMessage(Configuration configuration,
        string userId,
        InternalObjects.InternalChatMessage internalChatMessage,
        IDictionary<string, UserGroupDetailed> allUsers,
        bool buildAttachments = false)
    {

        ThrowIf.Argument.IsNull(internalChatMessage, nameof(internalChatMessage));
        ThrowIf.Argument.IsNull(allUsers, nameof(allUsers));

        var builtChatMessage = new ChatMessage();

        try
        {
            //Try to find the user account of the sender, so the message can be posted on their behalf.
            var sourceUser = allUsers.FirstOrDefault(c => c.Key.Equals(internalChatMessage.FromUserEmail, StringComparison.OrdinalIgnoreCase));

            // The builder is seeded with the source body so that inline attachment links are
            // appended after the original content.
            var sb = new StringBuilder(internalChatMessage.Body);

            if (buildAttachments)
            {
                sb.Append(BuildInlineContentHtml(configuration, userId, internalChatMessage));
            }
        
            builtChatMessage.Body = new ItemBody
            {
                Content = sb.ToString(),
                ContentType = BodyType.Html
            };

            var hostedContents = new List<ChatMessageHostedContent>();
            // A null HostedContents list leaves the message with an empty list rather than null.
            internalChatMessage.HostedContents?.ForEach(c =>
                hostedContents.Add(new ChatMessageHostedContent
                    { ContentBytes = c.ContentBytes, AdditionalData = c.AdditionalData, ContentType = c.ContentType }));

            builtChatMessage.HostedContents = hostedContents;
        
            builtChatMessage.From = new ChatMessageFromIdentitySet
                { User = new Identity { DisplayName = internalChatMessage.FromUserDisplayName } };

            builtChatMessage.ReplyToId = internalChatMessage.ReplyToId;
            // The source creation time is sent as UTC through AdditionalData, and a null source
            // time is sent as a null value.
            builtChatMessage.AdditionalData = new Dictionary<string, object>
                { { "createdDateTime", internalChatMessage.CreatedDateTime?.UtcDateTime } };

            // If no matching user is found, the sender keeps only the display name and has no Id.
            if (sourceUser.Value != null && !string.IsNullOrEmpty(sourceUser.Value.UniqueId))
            {
                //Try override the id with that of the new destination account.
                builtChatMessage.From!.User.Id = sourceUser.Value.UniqueId;
            }

            builtChatMessage.Subject = internalChatMessage.Subject;

        }
        catch (Exception ex)
        {
            // The message Id is never set by this method, so the logged Id is always null.
            log.Error(ex, "Error converting message with Id '{0}'", builtChatMessage.Id);
            // Any failure while building gives a null message, so callers must check for null.
            return null;
        }

        return builtChatMessage;
    }
    private static string BuildInlineContentHtml(Configuration c, string userId, InternalObjects.InternalChatMessage m)
    {
        // Links can only be built when document ids are being recorded, so otherwise nothing is
        // appended.
        if (!c.RecordDocumentIds || m == null)
        {
            return string.Empty;
        }

        if (m.Attachments == null || !m.Attachments.Any())
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        try
        {
            sb.Append("<p/>");

            //For each image attachment, find the migrated document and link to its destination location
            foreach (var att in m.Attachments.Where(c => c.ContentType?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) == true))
            {
                try
                {
                    // The lookup is made per attachment, so one failed lookup is logged and the
                    // rest still get processed.
                    var doc = InternalDocumentRecord.TryFindExistingMigratedDocument(c, userId, att.Id);

                    //Unable to find the file, write a placeholder message
                    if (doc == null)
                    {
                        sb.Append($"<div><p>{att.Name} (original file not found)</p></div>");
                        continue;
                    }

                    //Write the standard html content
                    sb.Append(
                        $"<div><div><table><tbody><tr><td><div><p><div><a href=\"{doc.DestinationLocation}\" target=\"_blank\">{doc.Name}</a></p></div></div></td></tr></tbody></table></div></div></div>");
                }
                catch (Exception ex)
                {
                    // The name is read again inside the catch so that the log call stays
                    // null-tolerant.
                    var attachmentName = att?.Name;
                    log.Error(ex, "Error appending inline content to body for attachment with Name '{0}'",
                        attachmentName);
                }
            }
        }
        catch (Exception e)
        {
            log.Error(e, "Error appending inline content to body");
        }

        return sb.ToString();
    }
}
