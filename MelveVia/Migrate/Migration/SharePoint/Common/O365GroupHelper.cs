/*
 * Static helpers that turn Microsoft Graph group, team and channel data and exported channel
 * messages into the migration's own models and HTML. BuildEmailChannelBody calls GetBodyContent,
 * which folds code-snippet and application card attachments into the text. It then appends an
 * attachment-location header and a list of referenced files, looked up among documents already
 * migrated. Channel and member conversion maps Graph Channel and ConversationMember objects to
 * ChannelModel and ChannelMemberModel, and maps emails to directory object bind URLs through a
 * user dictionary keyed by email. The static PermissionsToRemove list is shared state that
 * CheckRemoveAdmin prunes against a group's existing members, while the remaining methods are
 * small predicates and parsers for channel types, migration modes, team reuse and site URLs.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Newtonsoft.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using static MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Attachment = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Attachment;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;
using Content = MelveVia.Migrate.Migration.SharePoint.Common.Models.AttachmentContent.Content;
using Message = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message;
using UserType = global::MelveVia.Migrate.Migration.Core.UserType;
using Channel = global::Microsoft.Graph.Models.Channel;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public static partial class O365GroupHelper
{
    /// <summary>
    /// Shared, mutable list for the whole process; entries are tagged with IsExport so that
    /// CheckRemoveAdmin only touches the side (export or import) it is called for.
    /// </summary>
    public static List<GroupCleanup> PermissionsToRemove = new();

    private static readonly Logger _logger = LogManager.GetLogger(nameof(O365GroupHelper));

    /// <summary>
    /// A group counts as a team only when its resourceProvisioningOptions entry is an untyped array
    /// holding the exact string "Team", compared case-sensitively. A null dictionary, a missing key
    /// or a value of another shape all give false.
    /// </summary>
    public static bool IsMicrosoftTeam(IDictionary<string, object> additionalData)
    {
        if (additionalData == null || !additionalData.TryGetValue("resourceProvisioningOptions", out object value) || value is not global::Microsoft.Kiota.Abstractions.Serialization.UntypedArray resourceProvisioningOptions)
        {
            return false;
        }

        foreach (var option in resourceProvisioningOptions.GetValue())
        {
            if (option is global::Microsoft.Kiota.Abstractions.Serialization.UntypedString strVal && "Team".Equals(strVal.GetValue()))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an empty string whenever ExportChannelMessageType is Post, so no body is built in
    /// that mode. Otherwise the result is the body content, then the location header, then one
    /// paragraph per reference attachment.
    /// </summary>
    public static string BuildEmailChannelBody(Message message, string fromEmailAddress, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration, UserConfiguration userConfiguration)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(GetBodyContent(message, allUsers, configuration));
        int fileCount = 0;
        string body = string.Empty;

        // The body content is already appended at this point, so the placeholder below lands after
        // the message text and before the file list.
        if (configuration.ExportChannelMessageType != ExportChatMessage.Post)
        {
            string attachmentLocation = string.Empty;

            if (message != null && message.Attachments != null && message.Attachments.Count > 0)
            {
                // Only attachments with content type "reference" are treated as files; code
                // snippets and cards are handled inside GetBodyContent.
                if (message.Attachments.Any(a => "reference".Equals(a.ContentType)))
                {
                    attachmentLocation = "<p><b>Files attached to this message are located here:</b></p>" + GetAttachmentLocation(userConfiguration.ObjectType, configuration) + "<p></p>";
                    // Placeholder is replaced after the loop, once it is known whether any file
                    // was found among migrated documents.
                    stringBuilder.Append("{AttachmentsReference}");

                    foreach (var file in message.Attachments.Where(a => "reference".Equals(a.ContentType)))
                    {
                        // The sender's import name is preferred so the lookup searches the
                        // documents migrated for the person who posted. When no configuration
                        // matches, it falls back to the import name of the user being processed.
                        string userImportName = GetUserImportNameFromMigratedUsers(fromEmailAddress, configuration, userConfiguration);
                        if (string.IsNullOrEmpty(userImportName))
                        {
                            userImportName = userConfiguration.ImportName;
                        }
                        // A hit gives a paragraph whose hover title is the destination location. A
                        // miss just prints the attachment name and does not count toward
                        // fileCount.
                        var existingFile = InternalDocumentRecord.TryFindExistingMigratedDocument(configuration, userImportName, file.Id);
                        if (existingFile != null)
                        {
                            fileCount++;
                            stringBuilder.Append($"<p><span title=\"{existingFile.DestinationLocation}\">" + existingFile.Name + "</span></p>");
                        }
                        else
                            stringBuilder.Append($"<p>" + file.Name + "</p>");
                    }
                }
            }

            // With no migrated file found, the location header is dropped, e.g. two reference
            // attachments with no records leave only their two name paragraphs.
            if (fileCount == 0)
                attachmentLocation = string.Empty;

            body = stringBuilder.ToString().Replace("{AttachmentsReference}", attachmentLocation);
        }

        return body;
    }

    /// <summary>
    /// Builds the text in three parts: quoted code-snippet previews, then the body, then the
    /// summaries of application thumbnail cards. It changes message.Body.Content in place by
    /// stripping each snippet's attachment tag, so the caller's message is altered too.
    /// </summary>
    public static string GetBodyContent(Message message, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration)
    {
        StringBuilder content = new StringBuilder();

        if (message.Attachments != null && message.Attachments.Any())
        {
            // Each code-snippet attachment carries a quoted message. Its rendered preview is
            // placed before the body, and the matching attachment tag is removed from the body
            // text.
            foreach (var attachment in message.Attachments.Where(a => "application/vnd.microsoft.card.codesnippet".Equals(a.ContentType)))
            {
                var codeSnippetContent = GetCodeSnippetContent(attachment, allUsers, configuration, out var codeSnippetTag);

                if (!string.IsNullOrEmpty(codeSnippetContent))
                {
                    content.AppendLine(codeSnippetContent);

                    if (!string.IsNullOrEmpty(codeSnippetTag))
                    {
                        message.Body.Content = message.Body.Content.Replace(codeSnippetTag, string.Empty);
                    }
                }
            }
        }

        if (message.Body != null)
        {
            content.AppendLine(message.Body.Content);
        }

        // Thumbnail cards are read only for messages sent by an application, e.g. connector posts
        // whose visible text lives in the card JSON rather than in the body.
        if (message.From?.Application != null && message.Attachments != null && message.Attachments.Any())
        {
            foreach (var attachment in message.Attachments.Where(a => "application/vnd.microsoft.card.thumbnail".Equals(a.ContentType)))
            {
                if (!string.IsNullOrEmpty(attachment.Content))
                {
                    // Summary and each section's title, subtitle and text are appended in that
                    // order, each on its own line, skipping empty values.
                    var applicationContent = JsonConvert.DeserializeObject<Content>(attachment.Content);

                    if (applicationContent != null)
                    {
                        if (!string.IsNullOrEmpty(applicationContent.Summary))
                        {
                            content.AppendLine(applicationContent.Summary);
                        }

                        if (applicationContent.Sections != null)
                        {
                            foreach (var section in applicationContent.Sections)
                            {
                                if (!string.IsNullOrEmpty(section.ActivityTitle))
                                {
                                    content.AppendLine(section.ActivityTitle);
                                }

                                if (!string.IsNullOrEmpty(section.ActivitySubtitle))
                                {
                                    content.AppendLine(section.ActivitySubtitle);
                                }

                                if (!string.IsNullOrEmpty(section.ActivityText))
                                {
                                    content.AppendLine(section.ActivityText);
                                }
                            }
                        }
                    }
                }
            }
        }

        return content.ToString();
    }

    /// <summary>
    /// Gives the leading HTML fragment of the folder path shown in the attachment header of
    /// BuildEmailChannelBody, chosen by the kind of data being migrated. Any unlisted user type
    /// returns its enum name as the text.
    /// </summary>
    public static string GetAttachmentLocation(UserType userType, Configuration configuration)
    {
        bool isSourceMigrationNative = configuration.MigrationPlatformImport == MigrationPlatformImport.Native;

        switch (userType)
        {
            case UserType.Mailbox:
            case UserType.ArchiveMailbox:
                return "<p>documents\\mail\\";
            case UserType.ChannelMailbox:
                // For non-native imports the path keeps the literal tokens ChannelMembershipType
                // and ChannelDisplayName in angle brackets. For native imports only the top folder
                // is shown.
                return isSourceMigrationNative ? "<p>Emails\\" : "<p>Emails\\<ChannelMembershipType>\\<ChannelDisplayName>\\";
            case UserType.Files:
                return "<p>documents\\files\\";
            case UserType.Conversations:
                return "<p>channelMessageAttachments\\";
            default:
                return userType.ToString();
        }
    }

    /// <summary>
    /// Parses the id as a Guid or throws a plain Exception naming the bad value; it never returns
    /// Guid.Empty for text that does not parse.
    /// </summary>
    public static Guid ValidateGroupId(string groupId)
    {
        if (Guid.TryParse(groupId, out var entityGroupId))
        {
            return entityGroupId;
        }

        throw new Exception(groupId + " is not valid GroupId");
    }

    /// <summary>
    /// For each shared PermissionsToRemove entry on the same side as isExport, drops every added
    /// role that the group already lists for that email. Membership is checked through Contains on
    /// existingMembers, so the match follows InternalSystemGroupMember's equality.
    /// </summary>
    public static void CheckRemoveAdmin(bool isExport, Guid groupId, List<InternalSystemGroupMember> existingMembers)
    {
        if (existingMembers == null)
        {
            _logger.Debug("Method: CheckRemoveAdmin existingMembers is null");
            return;
        }

        bool isExportLocal = isExport;

        // Walks the whole shared list and skips entries whose IsExport does not match the flag.
        for (int i = 0; i < PermissionsToRemove.Count; i++)
        {
            var permissionToRemove = PermissionsToRemove[i];
            if (permissionToRemove.IsExport != isExportLocal)
            {
                continue;
            }

            // Walks the roles backwards because entries are removed from PermissionsAdded while
            // iterating. A forward loop would skip the element after each removal.
            for (int role = permissionToRemove.PermissionsAdded.Count - 1; role >= 0; role--)
            {
                var permission = permissionToRemove.PermissionsAdded[role];

                var member = new InternalSystemGroupMember
                {
                    MemberId = permissionToRemove.Email,
                    GroupId = groupId.ToString(),
                    MemberType = permission
                };

                if (existingMembers.Contains(member))
                {
                    permissionToRemove.PermissionsAdded.Remove(permission);
                }
            }
        }
    }

    /// <summary>
    /// Extension guard: throws when the group lookup returned null, using the supplied name in the
    /// message.
    /// </summary>
    public static void IsValidGroup(this InternalO365Group group, string groupName)
    {
        if (group == null)
        {
            throw new Exception(groupName + " is not valid GroupId");
        }
    }

    /// <summary>
    /// Wraps a single admin email with its roles and runs it through the same conversion as channel
    /// members. The result is empty when the email is not in users.
    /// </summary>
    public static List<ChannelMemberModel> ConvertAdminToMemberId(string adminEmail, List<string> roles, IDictionary<string, UserGroupDetailed> users)
    {
        var member = new ChannelMemberModel { Email = adminEmail, Roles = roles };
        return ConvertChannelMembersToIds(new List<ChannelMemberModel> { member }, users);
    }

    /// <summary>
    /// Converts emails to Graph conversation-member payloads, keeping only members whose email is a
    /// key in users. Missing ones are logged and dropped, so the result can be shorter than the
    /// input.
    /// </summary>
    public static List<ChannelMemberModel> ConvertChannelMembersToIds(List<ChannelMemberModel> channelMembers, IDictionary<string, UserGroupDetailed> users)
    {
        if (channelMembers == null)
        {
            _logger.Debug("Method: {0} channelMembers is null", nameof(ConvertChannelMembersToIds));
            return new List<ChannelMemberModel>();
        }

        var result = new List<ChannelMemberModel>();

        foreach (var channelMember in channelMembers)
        {
            // Lookup is by the dictionary's own key comparer, so case handling depends on how
            // users was built.
            if (users.TryGetValue(channelMember.Email, out var user))
            {
                result.Add(new ChannelMemberModel
                {
                    OdataType = "#microsoft.graph.aadUserConversationMember",
                    UserOdataBind = $"https://graph.microsoft.com/v1.0/directoryObjects/{user.UniqueId}",
                    Roles = channelMember.Roles != null && channelMember.Roles.Any() ? channelMember.Roles.Select(a => a?.ToLower()).ToList() : new List<string>(0),
                    UserId = user.UniqueId,
                    Email = channelMember.Email
                });
            }
            else
            {
                _logger.Warn("Channel member {0} was not found among users", channelMember.Email);
            }
        }

        return result;
    }

    public static Dictionary<string, object> ConvertAdminToAdId(Configuration configuration, IDictionary<string, UserGroupDetailed> users)
    {
        if (users == null)
        {
            return new Dictionary<string, object>(0);
        }

        var admins = new Dictionary<string, object>();

        if (users.TryGetValue(configuration.ExchangeWsAdminName, out var user))
        {
            admins.Add("owners@odata.bind", new List<string>() { $"https://graph.microsoft.com/v1.0/directoryObjects/{user.UniqueId}" });
        }

        return admins;
    }

    /// <summary>
    /// Case-insensitive match against the Private and Shared enum names; a null membershipType
    /// throws NullReferenceException.
    /// </summary>
    public static bool IsSharedOrPrivateChannel(string membershipType)
    {
        return membershipType.Equals(ChannelMembershipType.Private.ToString(), StringComparison.OrdinalIgnoreCase)
               || membershipType.Equals(ChannelMembershipType.Shared.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true when rename is not enabled and the destination channel name differs from the source primary channel name.
    /// </summary>
    public static bool ShouldSkipPrimaryChannelRename(string destinationChannelName, string sourcePrimaryChannelName, bool renameEnabled)
    {
        // Example: rename disabled, "General" versus "general" gives false, while "General" versus
        // "Main" gives true. Either name empty also gives false.
        if (renameEnabled) return false;
        if (string.IsNullOrEmpty(destinationChannelName) || string.IsNullOrEmpty(sourcePrimaryChannelName)) return false;
        return !string.Equals(destinationChannelName, sourcePrimaryChannelName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true in direct migration when the primary channel rename is skipped.
    /// </summary>
    public static bool ShouldCreateRenamedPrimaryAsChannel(string destinationChannelName, string sourcePrimaryChannelName, bool renameEnabled, bool isDirectMigration)
    {
        return isDirectMigration && ShouldSkipPrimaryChannelRename(destinationChannelName, sourcePrimaryChannelName, renameEnabled);
    }

    /// <summary>
    /// True when either direct migration or finalized direct migration applies.
    /// </summary>
    public static bool IsMigrationModeTeam(bool isDirectMigration, bool isDirectMigrationFinalized)
    {
        // Either flag alone is enough, e.g. (false, true) gives true.
        return isDirectMigration || isDirectMigrationFinalized;
    }

    /// <summary>
    /// Group members are exported unless this is a direct migration that has not been finalized.
    /// </summary>
    public static bool ShouldExportGroupMembers(bool isDirectMigration, bool finalizeDirectMigration)
    {
        // Only (direct migration true, finalize false) gives false; every other combination
        // exports members.
        return !isDirectMigration || finalizeDirectMigration;
    }

    /// <summary>
    /// Parses the destination team id when reuse applies and the id is not blank.
    /// </summary>
    public static bool TryGetReuseGroupId(bool reuseApplicable, string destinationTeamId, out Guid reuseGroupId)
    {
        // Output starts as Guid.Empty so every false path, including a failed parse, leaves it
        // empty.
        reuseGroupId = Guid.Empty;
        if (!reuseApplicable || string.IsNullOrWhiteSpace(destinationTeamId)) return false;
        return Guid.TryParse(destinationTeamId, out reuseGroupId);
    }

    /// <summary>
    /// True only when both the backing group and the team are live.
    /// </summary>
    public static bool ShouldReuseExistingTeam(bool backingGroupLive, bool teamLive)
    {
        return backingGroupLive && teamLive;
    }

    /// <summary>
    /// The current group email wins; when it is missing, a non-blank fresh row email is used; otherwise the constructor copy.
    /// </summary>
    public static string ResolvePreservedTeamEmail(string currentGroupEmail, string freshRowEmail, string ctorCopyEmail)
    {
        // Example: ("", "a@x", "b@x") gives "a@x", while ("", "", "b@x") gives "b@x".
        if (!string.IsNullOrEmpty(currentGroupEmail)) return currentGroupEmail;
        if (string.IsNullOrEmpty(freshRowEmail)) return ctorCopyEmail;
        return freshRowEmail;
    }

    /// <summary>
    /// Maps a membership type string to the enum case-insensitively. Any value other than Private,
    /// Shared or Standard ends in an ArgumentException.
    /// </summary>
    public static ChannelMembershipType GetChannelType(string membershipType)
    {
        ThrowIf.Argument.IsEmpty(membershipType, nameof(membershipType));

        if (membershipType.Equals(ChannelMembershipType.Private.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return ChannelMembershipType.Private;
        }

        if (membershipType.Equals(ChannelMembershipType.Shared.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return ChannelMembershipType.Shared;
        }

        if (membershipType.Equals(ChannelMembershipType.Standard.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return ChannelMembershipType.Standard;
        }

        throw new ArgumentException("membershipType");
    }

    /// <summary>
    /// Graph errors are reported as their error code followed by their message; any other exception
    /// yields its own Message.
    /// </summary>
    public static string TryGetUserFriendlyMessage(Exception ex)
    {
        if (ex is ODataError err)
        {
            return err.Error.Code + " " + err.Error.Message;
        }

        return ex.Message;
    }

    /// <summary>
    /// Reduces a site URL to its scheme, host and first two path segments, e.g. a path
    /// /sites/name/Shared/file becomes /sites/name.
    /// </summary>
    public static string GetSafePrivateSiteUrl(string url)
    {
        return GetHostAndPath(url, out string _, out string _, true, true);
    }

    /// <summary>
    /// Returns host plus path and also hands both back through out parameters. Empty input yields
    /// empty strings and no Uri is built.
    /// </summary>
    public static string GetHostAndPath(string url, out string host, out string path, bool withScheme = true, bool isPrivateChannel = false, bool decodePath = false)
    {
        // Zero, used as the base index when comparing the segment count.
        const int noIndex = default;

        if (string.IsNullOrEmpty(url))
        {
            host = string.Empty;
            path = string.Empty;
            return string.Empty;
        }

        var uri = new Uri(url);
        host = (withScheme ? uri.Scheme + Uri.SchemeDelimiter + uri.Host : uri.Host).Trim('/');
        // Uri segments include the leading "/", so three segments cover "/", "sites/" and the site
        // name.
        int ignoreSegments = 3;

        // Non-private URLs longer than three segments keep their whole path. Private-channel URLs
        // are always cut to the first three segments.
        if (!isPrivateChannel && uri.Segments.Length > noIndex + ignoreSegments)
        {
            ignoreSegments = uri.Segments.Length;
        }

        // Segments keep their trailing slashes, so joining and trimming the end gives
        // "/sites/name" rather than "/sites/name/". A bare host gives "/" below.
        path = string.Join(string.Empty, uri.Segments.Take(ignoreSegments)).TrimEnd('/');

        if (string.IsNullOrEmpty(path))
        {
            path = "/";
        }

        if (decodePath)
        {
            path = WebUtility.UrlDecode(path);
        }

        return host + path;
    }

    /// <summary>
    /// Only Azure AD user members are mapped; any other ConversationMember subtype returns null,
    /// which BuildChannelMembers filters out.
    /// </summary>
    public static ChannelMemberModel BuildChannelMember(ConversationMember conversationMember)
    {
        if (conversationMember is not AadUserConversationMember aadUserConversationMember)
        {
            return null;
        }

        return new ChannelMemberModel
        {
            Id = aadUserConversationMember.Id,
            Roles = aadUserConversationMember.Roles.ToList(),
            DisplayName = aadUserConversationMember.DisplayName,
            Email = aadUserConversationMember.Email,
            UserId = aadUserConversationMember.UserId
        };
    }

    public static List<ChannelMemberModel> BuildChannelMembers(IList<ConversationMember> conversationMembers)
    {
        var result = new List<ChannelMemberModel>();

        if (conversationMembers == null || !conversationMembers.Any())
        {
            return result;
        }

        result.AddRange(conversationMembers.ToList().Select(BuildChannelMember).Where(a => a != null));

        return result;
    }

    /// <summary>
    /// Copies the Graph channel's fields into ChannelModel and converts its Members collection. A
    /// null channel returns null.
    /// </summary>
    public static ChannelModel BuildChannel(Channel channel, Channel primaryChannel = null)
    {
        if (channel == null)
        {
            return null;
        }

        var channelModel = new ChannelModel
        {
            Id = channel.Id,
            Description = channel.Description,
            DisplayName = channel.DisplayName,
            Email = channel.Email,
            MembershipType = channel.MembershipType?.ToString(),
            WebUrl = channel.WebUrl,
            ChannelMembers = BuildChannelMembers(channel.Members),
            CreatedDateTime = channel.CreatedDateTime,
            IsFavoriteByDefault = channel.IsFavoriteByDefault,
            IsPrimary = IsPrimaryChannel(channel, primaryChannel),
        };

        return channelModel;
    }

    private static bool IsPrimaryChannel(Channel channel, Channel primaryChannel)
    { 
        // Compared by Id only, so a missing primaryChannel always marks the channel as not
        // primary.
        return channel != null && primaryChannel != null && channel.Id == primaryChannel.Id;
    }

    /// <summary>
    /// Turns a code-snippet card into a quoted line: the header, the sender's display name, a line
    /// break and the preview text. The out tag matches the attachment element for that message id,
    /// so GetBodyContent can strip it. Any exception is logged and yields empty content.
    /// </summary>
    private static string GetCodeSnippetContent(Attachment attachment, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration, out string attachmentTag)
    {
        attachmentTag = string.Empty;
        string statementContent = string.Empty;

        try
        {
            if (attachment.ContentType != "application/vnd.microsoft.card.codesnippet")
            {
                return string.Empty;
            }

            var codeSnippetContent = JsonConvert.DeserializeObject<TeamsChatMessageReference>(attachment.Content);

            if (codeSnippetContent != null)
            {
                StringBuilder codeStatement = new StringBuilder();
                string statementHeader = "User said:";
                string fromUserName = string.Empty;

                // Without a user dictionary the header stays "User said:" and no name follows.
                // With one, the header becomes the sender's resolved email and the display name is
                // appended.
                if (allUsers != null)
                {
                    statementHeader = O365UserEmailResolver.GetEmailFromUserId(codeSnippetContent.MessageSender.User.Id, allUsers, configuration);
                    fromUserName = codeSnippetContent?.MessageSender?.User?.DisplayName;
                }

                codeStatement.AppendLine($"{statementHeader} {fromUserName}: <br/> \"{codeSnippetContent.MessagePreview}\"");

                attachmentTag = $"<attachment id=\"{codeSnippetContent.MessageId}\"></attachment>";
                statementContent = codeStatement.ToString();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error while processing attachments codesnippet");
            return string.Empty;
        }

        return statementContent;
    }

    /// <summary>
    /// Finds the import name for a sender by matching ExportName against the full email or against
    /// StringUtil.GetEmailNamePart of it, ignoring case. The current user is checked first, then
    /// every configured user. An empty string means no match or an error was logged.
    /// </summary>
    private static string GetUserImportNameFromMigratedUsers(string fromEmailAddress, Configuration configuration, UserConfiguration userConfiguration)
    {
        string importName = string.Empty;
        try
        {
            string exportName = userConfiguration.ExportName;
            if (string.Equals(exportName, fromEmailAddress, StringComparison.InvariantCultureIgnoreCase) || string.Equals(exportName, StringUtil.GetEmailNamePart(fromEmailAddress), StringComparison.InvariantCultureIgnoreCase))
            {
                importName = userConfiguration.ImportName;
                return importName;
            }
            var user = configuration.UserConfigurations.FirstOrDefault(a => string.Equals(a.ExportName, fromEmailAddress, StringComparison.InvariantCultureIgnoreCase) || string.Equals(a.ExportName, StringUtil.GetEmailNamePart(fromEmailAddress), StringComparison.InvariantCultureIgnoreCase));
            if (user != null)
            {
                importName = user.ImportName;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error in GetUserImportNameFromMigratedUsers");
        }

        return importName;
    }

    /// <summary>
    /// Case-insensitive comparison against the Shared enum name; a null membershipType throws
    /// NullReferenceException.
    /// </summary>
    public static bool IsSharedChannel(string membershipType)
    {
        return membershipType.Equals(ChannelMembershipType.Shared.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Case-insensitive comparison against the Private enum name; a null membershipType throws
    /// NullReferenceException.
    /// </summary>
    public static bool IsPrivateChannel(string membershipType)
    {
        return membershipType.Equals(ChannelMembershipType.Private.ToString(), StringComparison.OrdinalIgnoreCase);
    }
}
