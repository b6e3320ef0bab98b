/*
 * Imports a Microsoft Teams team into Google Chat spaces created in import mode, one space per
 * channel. RemoveGroupMember runs first. It gets or creates a space for each channel and stores
 * the channel-to-space mapping, both in a database table and in a SQLite-backed dictionary.
 * ProvisionGroup then imports one channel's exported messages: root messages first, then replies,
 * which find their thread through _parentMessageIdLookup. AddGroupMember finalizes each mapped
 * space and grants member permissions. _botServiceWrapper is assigned only inside
 * TryDetermineSpaceManager, so ProvisionGroup depends on RemoveGroupMember or AddGroupMember
 * having run on the same instance.
 */
using Google;
using Google.Apis.HangoutsChat.v1.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ChannelMessageReaction = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Reaction;
using InternalChatMessage = MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;
using ChatAttachment = MelveVia.Migrate.Migration.Core.InternalObjects.ChatAttachment;

namespace MelveVia.Migrate.Migration.Google
{
  internal sealed partial class TeamsToSpacesImporter : IOffice365GroupSync
  {
    /// <summary>
    /// Persistent map from Teams channel id to channel display name, filled in RemoveGroupMember.
    /// ImportMessageToSpace processes hosted images only for channels whose id is present here.
    /// </summary>
    private readonly SqliteBackedDictionary<string> _channelDisplayNameCache;
    private readonly IDbAccess _dbAccess;
    /// <summary>
    /// Persistent map from Teams channel id to destination space name. It is rebuilt from the
    /// database rows when empty and gains an entry whenever GetOrCreateSpaceInImportMode creates a
    /// space.
    /// </summary>
    private readonly SqliteBackedDictionary<string> _sourceChannelToSpaceMapping;
    private readonly IUserStatistics _userStatistics;
    private readonly string _userId;
    private readonly Configuration _configuration;
    /// <summary>
    /// Active destination users keyed by email, loaded once from the admin service. It limits which
    /// addresses can be impersonated, can own a space or can react.
    /// </summary>
    private readonly Dictionary<string, string> _usersWithWorkspace;
    /// <summary>
    /// Filled by GetSpaceMessages in ProvisionGroup and looked up by the identifier from
    /// BuildSpaceMessageIdentifier. A hit means the message already exists in the space and is
    /// skipped.
    /// </summary>
    private readonly SqliteBackedDictionary<Message> _spaceMessageCache;
    private readonly IImportSpaceMessageBuilder _spaceMessageBuilder;
    /// <summary>
    /// Maps a Teams message id to the thread name of the Chat message created for it. Replies look
    /// up their ReplyToId here to join the right thread.
    /// </summary>
    private readonly SqliteBackedDictionary<string> _parentMessageIdLookup;
    /// <summary>
    /// Wrapper of the user chosen as space manager, or of the admin as fallback. It is reassigned
    /// by every TryDetermineSpaceManager call and then used to create, read and finalize spaces.
    /// </summary>
    private IGoogleHangoutsServiceWrapper _botServiceWrapper;
    /// <summary>
    /// Drive folder id for hosted attachments, created on first need and reused for every later
    /// message handled by this instance.
    /// </summary>
    private string _chatAttachmentsFolderDocumentId;
    /// <summary>
    /// Chat service wrappers keyed by user email, compared case-insensitively. Entries are added by
    /// GoogleSpacesHelper.InitialiseServicesCacheFromEmails.
    /// </summary>
    private readonly Dictionary<string, IGoogleHangoutsServiceWrapper> _cachedHangoutWrappers = new Dictionary<string, IGoogleHangoutsServiceWrapper>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Guards CreateParentFolder so that only one folder import runs at a time.
    /// </summary>
    private readonly object _parentFolderDocumentIdLockObject = new object();
    private readonly HashSet<string> _processedItems = new HashSet<string>();

    private static readonly Logger _logger = LogManager.GetLogger("MicrosoftTeamsToSpacesImporter");

    /// <summary>
    /// Null checks run before any field is set, so a missing argument fails before database or API
    /// work starts. Each SqliteBackedDictionary name is built from the user and a fixed suffix, so
    /// the four stores stay separate per user.
    /// </summary>
    public TeamsToSpacesImporter(Configuration configuration, UserConfiguration user, IUserStatistics userStatistics)
    {
      ThrowIf.Argument.IsNull(configuration, "configuration");
      ThrowIf.Argument.IsNull(user, "user");
      ThrowIf.Argument.IsNull(userStatistics, "userStatistics");
      _configuration = configuration;
      _userStatistics = userStatistics;
      _userId = user.ImportName;
      // Opens access to the channel-to-space mapping table for this user. CheckSchema runs before
      // any Load or Save uses it.
      _dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalTeamChannelToSpaceMapping), _userId, true, true, false);
      _dbAccess.CheckSchema();
      // Loads the active destination users once. Every later membership or impersonation check
      // reads this snapshot instead of calling the admin service again.
      _usersWithWorkspace = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain, _configuration.GMailAdminName, false).LoadActiveCachedUsersEmailAndId(null, true);
      _sourceChannelToSpaceMapping = new SqliteBackedDictionary<string>(_configuration, _userId, GoogleSpacesHelper.BuildSqliteBackedDictionaryName(user, "_sourceChannelToSpaceMappingCache", _userId), false, null)
      {
        CacheSize = 0
      };
      _parentMessageIdLookup = new SqliteBackedDictionary<string>(_configuration, _userId, GoogleSpacesHelper.BuildSqliteBackedDictionaryName(user, "_messageIdMap", _userId), false, null)
      {
        CacheSize = 0
      };
      _channelDisplayNameCache = new SqliteBackedDictionary<string>(_configuration, _userId, GoogleSpacesHelper.BuildSqliteBackedDictionaryName(user, "_channelIdMap", _userId), false, null)
      {
        CacheSize = 0
      };
      _spaceMessageCache = new SqliteBackedDictionary<Message>(_configuration, _userId, GoogleSpacesHelper.BuildSqliteBackedDictionaryName(user, "_existingMessages", _userId), false, null)
      {
        CacheSize = 0
      };
      IInternalDocumentMappingRepository documentMappingRepository = new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(configuration.SqlConnectionString, configuration.ImportDomain);
      // The message builder resolves migrated document links through the document mapping
      // repository created just above.
      _spaceMessageBuilder = new ImportSpaceMessageBuilder(_configuration, _userId, documentMappingRepository, null);
    }

    /// <summary>
    /// Creates or reuses the destination space for every channel of the team and records one
    /// mapping row per channel and space pair. A failure inside one channel is saved as that
    /// channel's failed result and the loop moves on. Failures outside the loop are logged and
    /// rethrown.
    /// </summary>
    public void RemoveGroupMember(InternalO365Group group)
    {
      ThrowIf.Argument.IsNull(group, "group");
      try
      {
        // Service wrappers for all group members are prepared first, so TryDetermineSpaceManager
        // can find a cached wrapper for an owner.
        GoogleSpacesHelper.InitialiseServicesCacheFromEmails(_cachedHangoutWrappers, _usersWithWorkspace, [.. group.Members.Select((InternalSystemGroupMember m) => m.MemberId)], _configuration);
        // The mapping is loaded from the database only while the dictionary is empty, so restarted
        // runs reuse spaces created earlier.
        if (_sourceChannelToSpaceMapping.Count == 0)
        {
          InitialiseSourceSpaceMapping();
        }

        _userStatistics.UpdateStatus("Creating Spaces...");
        foreach (ChannelModel channel in group.Team.Channels)
        {
          try
          {
            if (!_channelDisplayNameCache.ContainsKey(channel.Id))
            {
              _channelDisplayNameCache.Add(channel.Id, channel.DisplayName);
            }

            // A false result only produces a warning. The admin wrapper has already been assigned
            // as fallback; when that is missing the call throws and the channel is failed.
            if (!TryDetermineSpaceManager(channel, group, out string warningMessages))
            {
              _logger.Warn(warningMessages);
            }

            Space space = GetOrCreateSpaceInImportMode(channel);
            if (space == null)
            {
              // GetOrCreateSpaceInImportMode returns null after recording its own failure result;
              // throwing here also records a failure for the channel through the catch below.
              throw new GoogleImporterException("Unable to Get or Create space in import mode from channel '" + channel.DisplayName + "'.");
            }

            // Stores the channel's own member emails when it has any, otherwise the ids of all
            // group members, as one comma-separated string.
            string value = (channel.ChannelMembers.Any() ? string.Join(", ", channel.ChannelMembers.Select((ChannelMemberModel to) => to.Email)) : string.Join(", ", group.Members.Select((InternalSystemGroupMember m) => m.MemberId)));
            InternalTeamChannelToSpaceMapping internalTeamChannelToSpaceMapping = new InternalTeamChannelToSpaceMapping(_configuration, _userId);
            // The row key joins channel id and space name with an underscore, for example channel
            // "c1" and space "s1" give "c1_s1". ProvisionGroup and AddGroupMember load rows by the
            // same key.
            if (!_dbAccess.Load(internalTeamChannelToSpaceMapping, channel.Id + "_" + space.Name))
            {
              internalTeamChannelToSpaceMapping.ChannelId = channel.Id;
              internalTeamChannelToSpaceMapping.SpaceName = space.Name;
              internalTeamChannelToSpaceMapping.Id = channel.Id + "_" + space.Name;
              internalTeamChannelToSpaceMapping.UserId = _userId;
              internalTeamChannelToSpaceMapping.ChannelMembers = value;
              internalTeamChannelToSpaceMapping.Created = DateTime.UtcNow;
              // The from-date filter is saved with the row, so later message imports use the value
              // from when the space was set up.
              internalTeamChannelToSpaceMapping.ChatMessagesFromDate = _configuration.ChatMessagesFromDate;
              _dbAccess.Save(internalTeamChannelToSpaceMapping);
            }
            else if (!CheckSpaceStatus(internalTeamChannelToSpaceMapping.SpaceName, internalTeamChannelToSpaceMapping.IsFinalized))
            {
              throw new GoogleImporterException(string.Format("Space has been finalized and BOT can not be added by : {0}", _botServiceWrapper.UserEmail));
            }
          }
          catch (Exception ex)
          {
            ItemResult.SaveOtherImportResult(_configuration, _userStatistics, channel.Id, _userId, channel.DisplayName, ex, ItemResult.RESULT_FAILURE);
          }
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error initializing spaces import for Team {group.Team.DisplayName}", group.Team.DisplayName);
        throw;
      }
    }

    /// <summary>
    /// Imports one Teams message into a space and records the outcome. The spaceDisplayName
    /// parameter receives the mapped space name and spaceId receives the Teams channel id.
    /// parentMessageId is the thread name for replies and null for root messages. Every exception
    /// is caught and saved as a failed result, so the caller continues with the next message.
    /// </summary>
    private void ImportMessageToSpace(InternalChatMessage chatMessage, string spaceDisplayName, string migratedInternalMessageId, string spaceId, string importUserId, DateTime? finalizeDate, DateTime? chatMessagesFromDate, bool? isFinalized, string parentMessageId, GoogleDriveFileImporter driveFileImporter)
    {
      try
      {
        _logger.Trace("Importing space message with internal Id {internalMessageId}", migratedInternalMessageId);
        string teamsImpersonatedAddress = chatMessage.FromUserEmail;
        // The sender's address is rewritten to the destination domain before the wrapper lookup,
        // because wrappers are keyed by destination emails.
        DomainReplacer.ReplaceDomainAddreses(ref teamsImpersonatedAddress, DomainReplacementType.Destination, _configuration);
        // A missing wrapper is created on demand for this one address. If it still cannot be
        // resolved, the message fails.
        if (!_cachedHangoutWrappers.TryGetValue(teamsImpersonatedAddress, out var psBotService))
        {
          GoogleSpacesHelper.InitialiseServicesCacheFromEmails(_cachedHangoutWrappers, _usersWithWorkspace, [.. new List<string> { teamsImpersonatedAddress }], _configuration);
          if (!_cachedHangoutWrappers.TryGetValue(teamsImpersonatedAddress, out psBotService))
          {
            throw new GoogleImporterException("Hangout service can not be resolved");
          }
        }

        if (!CheckSpaceStatus(spaceDisplayName, isFinalized ?? false))
        {
          throw new GoogleImporterException(string.Format("Space has been finalized and BOT can not be added by : {0}", _botServiceWrapper.UserEmail));
        }

        // For an already migrated message, its thread name is still stored so that replies
        // imported later can join the existing thread.
        if (_spaceMessageCache.TryGetValue(migratedInternalMessageId, out Message existingMessage))
        {
          _logger.Trace("Message with internal Id {internalMessageId} has already been migrated. Skipping", migratedInternalMessageId);
          ItemResult.SaveChatMessageImportResult(_configuration, _userStatistics, migratedInternalMessageId, _userId, "Already Exists", null, ItemResult.RESULT_SUCCESS_EXISTS);
          _parentMessageIdLookup.Add(chatMessage.Id, existingMessage.Thread.Name);
          return;
        }

        // The configured from-date filter applies only while the space has no finalize date. Once
        // a finalize date exists, the check below uses that date instead.
        if (GoogleSpacesHelper.ShouldExcludeMessage(chatMessage.CreatedDateTime, chatMessagesFromDate) && !finalizeDate.HasValue)
        {
          string message = $"The message, dated {chatMessage.CreatedDateTime:dd/MM/yyyy} at {chatMessage.CreatedDateTime:HH:mm:ss}, cannot be imported as it is dated before the filter configured 'Migrate chat messages from' {chatMessagesFromDate:dd/MM/yyyy} at {chatMessagesFromDate:HH:mm:ss}.";
          ItemResult.SaveChatMessageImportResult(_configuration, _userStatistics, GoogleSpacesHelper.BuildRecordId(chatMessage.Id, _userId), _userId, message, null, ItemResult.RESULT_FAILURE);
          return;
        }

        if (GoogleSpacesHelper.ShouldExcludeMessage(chatMessage.CreatedDateTime, finalizeDate) && finalizeDate.HasValue)
        {
          string message2 = $"The space was finalised on {finalizeDate:dd/MM/yyyy} at {finalizeDate:HH:mm:ss}. The message, dated {chatMessage.CreatedDateTime:dd/MM/yyyy} at {chatMessage.CreatedDateTime:HH:mm:ss}, cannot be imported as it is dated before the finalisation date.";
          ItemResult.SaveChatMessageImportResult(_configuration, _userStatistics, GoogleSpacesHelper.BuildRecordId(chatMessage.Id, _userId), _userId, message2, null, ItemResult.RESULT_FAILURE);
          return;
        }

        // Attachments must already have been migrated as documents; ProcessMessageAttachments
        // finds their records by attachment id.
        List<InternalDocumentRecord> attachments = [];
        if (chatMessage.Attachments.Count > 0)
        {
          attachments = ProcessMessageAttachments(chatMessage.Attachments, importUserId);
        }

        // Hosted images are rewritten only for channels found in the display-name cache. A null
        // result keeps the original body.
        if (_channelDisplayNameCache.TryGetValue(spaceId, out _))
        {
          string bodyWithDocumentLinks = TryReplaceReferencesToHostedContentWithDocumentUri(chatMessage, "Migrated Hosted Attachments", migratedInternalMessageId, importUserId, driveFileImporter);
          if (bodyWithDocumentLinks != null)
          {
            chatMessage.Body = bodyWithDocumentLinks;
          }
        }
        else
        {
          _logger.Trace("Unable to resolve channel name for channel with Id {channelId}. Cannot process hosted content in message with internal Id {internalMessageId}", spaceId, migratedInternalMessageId);
        }

        // The builder flags content that must go to Drive as a text document. In that case
        // AppendMessageToTextBasedDocument rewrites the card text with a link before the message
        // is sent.
        var (spaceMessage, isHtmlContentForDrive, htmlContentForDrive) = _spaceMessageBuilder.BuildSpaceMessageFromTeamsMessage(chatMessage, attachments, _usersWithWorkspace, psBotService.IsBot, driveFileImporter != null, parentMessageId);
        if (isHtmlContentForDrive)
        {
          AppendMessageToTextBasedDocument(chatMessage, migratedInternalMessageId, htmlContentForDrive, spaceMessage, psBotService, teamsImpersonatedAddress, driveFileImporter);
        }

        // True for replies, since only they carry a parent thread name. The flag is passed to the
        // create call.
        bool isSharedDriveUpload = parentMessageId != null;
        // GoogleSpacesHelper.EmptyMessageCheck runs on the built message before it is sent.
        GoogleSpacesHelper.EmptyMessageCheck(spaceMessage);
        Message createdMessage = psBotService.CreateSpaceMessageWithMetadata(spaceMessage, spaceDisplayName, migratedInternalMessageId, isSharedDriveUpload, ChatNotificationType.Silent);
        if (createdMessage != null)
        {
          ItemResult.SaveChatMessageImportResult(_configuration, _userStatistics, migratedInternalMessageId, _userId, "Created", null, ItemResult.RESULT_SUCCESS);
        }
        else
        {
          _logger.Trace("Unable to create message with internal id {internalMessageId} in space with Id {spaceName}", migratedInternalMessageId, spaceDisplayName);
          ItemResult.SaveChatMessageImportResult(_configuration, _userStatistics, migratedInternalMessageId, _userId, "Failed", null, ItemResult.RESULT_FAILURE);
          return;
        }

        // Only root messages register their thread, so the lookup maps Teams root ids to thread
        // names.
        if (!isSharedDriveUpload)
        {
          _parentMessageIdLookup.Add(chatMessage.Id, createdMessage.Thread.Name);
        }

        // Reactions are added after the message exists, because they need the created message's
        // resource name.
        HandleMessageReactions(chatMessage, createdMessage.Name);
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error importing message to space with Id {spaceName}", spaceDisplayName);
        ItemResult.SaveChatMessageImportResult(_configuration, _userStatistics, migratedInternalMessageId, _userId, "Failed", ex, ItemResult.RESULT_FAILURE);
      }
    }

    /// <summary>
    /// Uploads long message content as a text file to the hosted attachments folder and points the
    /// card text to it. The title comes from the subject with ".txt" appended when missing. For
    /// example, "Notes" becomes "Notes.txt", "a.TXT" stays as it is, and an empty subject becomes
    /// the message identifier plus ".txt".
    /// </summary>
    private void AppendMessageToTextBasedDocument(InternalChatMessage chatMessage, string migratedInternalMessageId, string htmlContentForDrive, Message cardMessage, IGoogleHangoutsServiceWrapper senderServiceWrapper, string teamsImpersonatedAddress, GoogleDriveFileImporter driveFileImporter)
    {
      string documentTitle = chatMessage.Subject;
      if (string.IsNullOrEmpty(documentTitle))
      {
        documentTitle = migratedInternalMessageId + ".txt";
      }
      else if (!documentTitle.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
      {
        documentTitle += ".txt";
      }

      // Without a Drive importer, only a warning is written and the message is sent with its
      // content unchanged.
      if (driveFileImporter == null)
      {
        _logger.Warn("Unable to resolve Google Drive file importer for message {internalMessageId}", migratedInternalMessageId);
        return;
      }

      // The folder is created on first use. If it is still empty afterwards, the message fails
      // instead of uploading without a parent.
      if (string.IsNullOrEmpty(_chatAttachmentsFolderDocumentId))
      {
        _chatAttachmentsFolderDocumentId = CreateParentFolder(_userStatistics, driveFileImporter.GetResolvedUserEmail(), "Migrated Hosted Attachments", driveFileImporter, createLinkedGCPFolder: false);
      }

      if (string.IsNullOrEmpty(_chatAttachmentsFolderDocumentId))
      {
        throw new GoogleImporterException("Chat attachments folder could not be created for user " + driveFileImporter.GetResolvedUserEmail() + ". Please check the configuration and permissions.");
      }

      // The document record is stored under the conversation id as its location.
      // ImportDocumentsByLocation with that same id then uploads it.
      GoogleSpacesHelper.CreateInternalDocument(_configuration, documentTitle, "text/plain", chatMessage.ConversationId, Encoding.UTF8.GetBytes(htmlContentForDrive), "Migrated Hosted Attachments", _chatAttachmentsFolderDocumentId, driveFileImporter.GetUserId());
      List<UploadedDocument> uploadedDocuments = driveFileImporter.ImportDocumentsByLocation(_userStatistics, chatMessage.ConversationId, new List<AclItem>(), true, true);
      if (uploadedDocuments != null && uploadedDocuments.Any())
      {
        // The text gets a link to the first uploaded document. The original sender address is
        // added only when the sending wrapper is a bot, since then Chat shows the bot as author.
        cardMessage.Text = _spaceMessageBuilder.IncludeOriginalSenderInText(false, false, cardMessage.Text, senderServiceWrapper.IsBot ? teamsImpersonatedAddress : null, true, false, true, uploadedDocuments[0].DocumentUri);
        StringBuilder stringBuilder = new(cardMessage.Text);
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("📎 *Attachments:*");
        stringBuilder.Append(uploadedDocuments[0].DocumentUri);
      }
      else
      {
        _logger.Trace("Unable to upload truncated message with internal Id {internalMessageId} to Shared Drive", migratedInternalMessageId);
      }
    }

    /// <summary>
    /// Parses the message HTML and replaces each img element with a Chat-style link text
    /// "&amp;lt;uri|🖼️ label&amp;gt;" to a Drive copy of the image. If there is no img element, the
    /// body is returned unchanged. Otherwise the rewritten HTML is returned, and images that cannot
    /// be processed stay in place.
    /// </summary>
    private string TryReplaceReferencesToHostedContentWithDocumentUri(InternalChatMessage chatMessage, string chatAttachmentFolderName, string internalMessageId, string importUserId, GoogleDriveFileImporter driveFileImporter)
    {
      _logger.Trace("Processing hosted content");
      HtmlDocument htmlDocument = new();
      htmlDocument.LoadHtml(chatMessage.Body);
      List<HtmlNode> imageNodes = htmlDocument.DocumentNode.Descendants("img").ToList();
      if (imageNodes.Count == 0)
      {
        _logger.Trace("No hosted content found for message with internal Id {internalMessageId}", internalMessageId);
        return chatMessage.Body;
      }

      foreach (HtmlNode image in imageNodes)
      {
        string source = null;
        string contentType = null;
        string documentId = null;
        if (!image.Attributes.Contains("src"))
        {
          _logger.Trace("Unable to process hosted content in message with internal Id {internalMessageId}. Invalid HTML. Skipping", internalMessageId);
          continue;
        }

        source = image.Attributes["src"].Value;
        string alternateText = image.Attributes["alt"]?.Value;
        // Without an itemid attribute a random GUID is used. That id is only used in log lines,
        // because both upload branches replace it with a hash of the source.
        if (!image.Attributes.Contains("itemid"))
        {
          documentId = Guid.NewGuid().ToString();
          _logger.Trace("Unable to determine the Id of hosted content for message with internal Id {internalMessageId}. Building a new Id as '{documentId}'.", internalMessageId, documentId);
        }
        else
        {
          documentId = image.Attributes["itemid"].Value;
        }

        // A source without a semicolon is treated as a URL and goes through the branch below.
        // Anything else is parsed as a data URI.
        if (!source.Contains(';'))
        {
          // Only URLs accepted by IsSupportedHostedImageSource are downloaded. Others fall through
          // to the continue and keep their img element.
          if (IsSupportedHostedImageSource(source))
          {
            try
            {
              if (driveFileImporter == null)
              {
                _logger.Trace("Unable to resolve Google Drive file importer for document with Id {documentId} in message with internal Id {internalMessageId}", documentId, internalMessageId);
                continue;
              }

              if (string.IsNullOrEmpty(_chatAttachmentsFolderDocumentId))
              {
                _chatAttachmentsFolderDocumentId = CreateParentFolder(_userStatistics, driveFileImporter.GetResolvedUserEmail(), chatAttachmentFolderName, driveFileImporter, createLinkedGCPFolder: false);
              }

              // The id is the SHA1 of the lowercased URL followed by "_" and the import user id,
              // so the same image for the same user always maps to the same document.
              documentId = StringUtil.SHA1(source.ToLower()) + "_" + importUserId;
              // The image is downloaded synchronously with the shared HttpClient. A failed
              // download is caught below and leaves the img in place.
              byte[] imageBytes = TaskHelper.ExecuteSyncTask(() => HttpClientProvider.Client.GetByteArrayAsync(source));
              // This branch always stores the downloaded bytes with content type "image/gif".
              CreateDocumentRecord(documentId, chatAttachmentFolderName, chatMessage.Id, imageBytes, "image/gif", importUserId, alternateText);
              List<UploadedDocument> uploadedDocuments = driveFileImporter.ImportDocumentsByLocation(_userStatistics, documentId, new List<AclItem>(), true, false);
              if (uploadedDocuments != null && uploadedDocuments.Any())
              {
                // For a file already in Drive, the link is built from ExistingFileId as a Drive
                // edit URL. That URL is also used as the label when alt text is empty or the
                // literal "undefined".
                if (uploadedDocuments[0].IsExist)
                {
                  string linkLabel = (string.IsNullOrEmpty(alternateText) || "undefined".Equals(alternateText) ? $"https://drive.google.com/file/d/{uploadedDocuments[0].ExistingFileId}/edit" : alternateText);
                  string documentUri2 = $"https://drive.google.com/file/d/{uploadedDocuments[0].ExistingFileId}/edit";
                  string content2 = $"&lt;{documentUri2}|🖼️ {linkLabel}&gt;";
                  HtmlTextNode newChild2 = image.OwnerDocument.CreateTextNode(content2);
                  image.ParentNode.ReplaceChild(newChild2, image);
                  // Records the existing file as a success-exists document result, so it appears
                  // in the statistics even though nothing was uploaded.
                  ItemResultsHelper.ProcessResults(_configuration, DbAccessFactory.Create(_configuration, typeof(InternalDocument), importUserId, true, false, false), _userStatistics, [new BatchResult(uploadedDocuments[0].Id, ItemResult.RESULT_SUCCESS_EXISTS, "Item already exists")], MessageType.Document, [new ImportMessageBase(uploadedDocuments[0].Id, 0L)], importUserId, false, false, true);
                }
                else
                {
                  string arg = (string.IsNullOrEmpty(alternateText) || "undefined".Equals(alternateText) ? uploadedDocuments[0].DocumentUri : alternateText);
                  string documentUri = uploadedDocuments[0].DocumentUri;
                  string content = $"&lt;{documentUri}|🖼️ {arg}&gt;";
                  HtmlTextNode newChild = image.OwnerDocument.CreateTextNode(content);
                  image.ParentNode.ReplaceChild(newChild, image);
                }
              }
              else
              {
                _logger.Error("Unable to upload file with id {internalDocument.Id} to Shared Drive", documentId);
              }
            }
            catch (Exception ex)
            {
              _logger.Error(ex, "Unable to upload file content to Shared Drive. Giffy Hosted content will not be included for message with internal message Id {internalMessageId}", internalMessageId);
            }
          }

          continue;
        }

        // Data URI parsing example: "data:image/png;base64,AAA" splits into "data:image/png" and
        // "base64,AAA". Substring(5) gives "image/png" and Substring(7) gives "AAA".
        string[] dataUriParts = source.Split(';');
        // Fewer than six characters means nothing follows "data:", so no mime type can be taken.
        if (dataUriParts[0].Length < 6)
        {
          _logger.Trace("Unable to determine mimetype for hosted content with Id {documentId} in message with internal Id {internalMessageId}. Skipping", documentId, internalMessageId);
          continue;
        }

        contentType = dataUriParts[0].Substring(5);
        // Fewer than eight characters means nothing follows "base64,", so there is no payload.
        if (dataUriParts[1].Length < 8)
        {
          _logger.Trace("Unable to obtain file for hosted content with Id {documentId} in message with internal Id {internalMessageId}", documentId, internalMessageId);
          continue;
        }

        // A payload that is not valid Base64 throws here, outside the try. The exception then
        // leaves this method, and ImportMessageToSpace records the message as failed.
        byte[] buffer = Convert.FromBase64String(dataUriParts[1].Substring(7));
        try
        {
          if (driveFileImporter == null)
          {
            _logger.Trace("Unable to resolve Google Drive file importer for document with Id {documentId} in message with internal Id {internalMessageId}", documentId, internalMessageId);
            continue;
          }

          if (string.IsNullOrEmpty(_chatAttachmentsFolderDocumentId))
          {
            _chatAttachmentsFolderDocumentId = CreateParentFolder(_userStatistics, driveFileImporter.GetResolvedUserEmail(), "Migrated Hosted Attachments", driveFileImporter, createLinkedGCPFolder: false);
          }

          if (string.IsNullOrEmpty(_chatAttachmentsFolderDocumentId))
          {
            throw new GoogleImporterException("Chat attachments folder could not be created for user " + driveFileImporter.GetResolvedUserEmail() + ". Please check the configuration and permissions.");
          }

          // Here the import user id is hashed together with the lowercased source, so the result
          // is a single hash with no suffix.
          documentId = StringUtil.SHA1(source.ToLower() + "_" + importUserId) ?? "";
          CreateDocumentRecord(documentId, chatAttachmentFolderName, chatMessage.Id, buffer, contentType, importUserId, alternateText);
          List<UploadedDocument> uploadedDocuments = driveFileImporter.ImportDocumentsByLocation(_userStatistics, documentId, new List<AclItem>(), true, false);
          if (uploadedDocuments != null && uploadedDocuments.Any())
          {
            string arg2 = (string.IsNullOrEmpty(alternateText) || "undefined".Equals(alternateText) ? uploadedDocuments[0].DocumentUri : alternateText);
            string documentUri3 = uploadedDocuments[0].DocumentUri;
            string content3 = $"&lt;{documentUri3}|🖼️ {arg2}&gt;";
            HtmlTextNode newChild3 = image.OwnerDocument.CreateTextNode(content3);
            image.ParentNode.ReplaceChild(newChild3, image);
          }
          else
          {
            _logger.Error("Unable to upload file with id {internalDocument.Id} to Shared Drive", documentId);
          }
        }
        catch (Exception ex)
        {
          _logger.Error(ex, "Unable to upload file content to Shared Drive. Hosted content will not be included for message with internal message Id {internalMessageId}", internalMessageId);
        }
      }

      return htmlDocument.DocumentNode.OuterHtml;
    }

    private static bool IsSupportedHostedImageSource(string source)
    {
      if (!Uri.TryCreate(source, UriKind.Absolute, out Uri uri))
      {
        return false;
      }

      string host = uri.Host;
      if (uri.Scheme == Uri.UriSchemeHttps && string.Equals(host, "statics.teams.cdn.office.net", StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }

      return (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
        && (string.Equals(host, "giphy.com", StringComparison.OrdinalIgnoreCase) || host.EndsWith(".giphy.com", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Builds the attachment folder descriptor for the chat owner and imports it through the Drive
    /// importer, returning its document id. It returns null when the importer is null.
    /// </summary>
    private string CreateParentFolder(IUserStatistics userStatistics, string chatOwner, string sourceChatFolderPath, GoogleDriveFileImporter driveFileImporter, bool createLinkedGCPFolder)
    {
      lock (_parentFolderDocumentIdLockObject)
      {
        InternalDocument folder = GoogleSpacesHelper.BuildChatAttachmentFolder(_configuration, chatOwner, sourceChatFolderPath);
        _logger.Debug("Google Chat Attachments Folder being processed :{chatOwner}, FolderId :{folderId}", chatOwner, folder.Id);
        return driveFileImporter?.ImportDocument(folder, null, userStatistics, null, null, chatOwner, false, true, true, createLinkedGCPFolder, false, true);
      }
    }

    /// <summary>
    /// Sets _botServiceWrapper to the first usable space owner and returns true. For private
    /// channels, the candidates are channel members with the "owner" role. For all other channels,
    /// they are group members of type OWNER. A candidate is used only if it is not null, is an
    /// active destination user and has a cached wrapper. Otherwise the admin wrapper is taken and
    /// false is returned with a warning listing the candidates. If that wrapper is missing too, the
    /// method throws.
    /// </summary>
    private bool TryDetermineSpaceManager(ChannelModel channel, InternalO365Group group, out string warningMessages)
    {
      warningMessages = string.Empty;
      string email = string.Empty;
      List<string> list = (string.Equals(channel.MembershipType, "Private", StringComparison.OrdinalIgnoreCase) ? [.. channel.ChannelMembers.Where((ChannelMemberModel m) => m.Roles.Contains("owner")).Select((ChannelMemberModel to) => to.Email)] : [.. group.Members.Where((InternalSystemGroupMember m) => string.Equals(m.MemberType, "OWNER", StringComparison.OrdinalIgnoreCase)).Select((InternalSystemGroupMember m) => m.MemberId)]);
      foreach (string item in list)
      {
        if (item == null)
        {
          _logger.Trace("Space owner is null for '" + channel.DisplayName + "'");
          continue;
        }

        if (!_usersWithWorkspace.ContainsKey(item))
        {
          _logger.Trace("Could not find the Space owner {spaceOwner} in the destination. Please verify that the address is correct or properly mapped through address mappings.");
          continue;
        }

        // Each failed lookup sets _botServiceWrapper to null through the out parameter. Either a
        // later candidate or the admin fallback replaces it.
        if (!_cachedHangoutWrappers.TryGetValue(item, out _botServiceWrapper))
        {
          _logger.Trace("Unable to resolve Space manager service for user {spaceOwner}. Cannot migrate channel with Id {channel.DisplayName}.", item, channel.DisplayName);
          continue;
        }

        _logger.Trace("Space owner found for Channel '{channel.DisplayName}'. Space will be created with the Owner: '{spaceOwner}'", channel.DisplayName, item);
        email = item;
        break;
      }

      if (!string.IsNullOrEmpty(email))
      {
        return true;
      }

      if (!_cachedHangoutWrappers.TryGetValue(GoogleSpacesHelper.GetAdminKey(_configuration.GMailAdminName), out _botServiceWrapper))
      {
        throw new GoogleImporterException($"Unable to resolve Hangout service for user {_configuration.GMailAdminName}. Cannot migrate channel with Id {channel.DisplayName}.");
      }

      warningMessages = "Space owner could not be resolved for any of the following email addresses: " + string.Join(", ", list);
      return false;
    }

    /// <summary>
    /// Runs only when finalize mode is configured. For each mapped channel, in the order from
    /// OrderChannels, it finalizes the space, marks the mapping row finalized with the current UTC
    /// time and grants member permissions. A missing mapping or a failed finalize is recorded for
    /// that channel only. A missing database row stops all remaining channels, and the error is
    /// logged, not rethrown.
    /// </summary>
    public void AddGroupMember(InternalO365Group group)
    {
      if (!_configuration.GoogleSpacesFinalizeImportModeMigration)
      {
        return;
      }

      ThrowIf.Argument.IsNull(group, "group");
      try
      {
        if (_sourceChannelToSpaceMapping.Count == 0)
        {
          InitialiseSourceSpaceMapping();
        }

        // Unlike RemoveGroupMember, the mapping is loaded before wrappers are initialised; the two
        // steps do not depend on each other.
        GoogleSpacesHelper.InitialiseServicesCacheFromEmails(_cachedHangoutWrappers, _usersWithWorkspace, [.. group.Members.Select((InternalSystemGroupMember m) => m.MemberId)], _configuration);
        _userStatistics.UpdateStatus("Finalizing Spaces...");
        foreach (ChannelModel channel in MicrosoftTeamGoogleSpaceHelper.OrderChannels(group.Team.Channels))
        {
          // Private and shared channels get their own channel member list. Standard channels get
          // the whole group.
          bool isSenderMemberPermissionsNeeded = string.Equals(channel.MembershipType, "Private", StringComparison.OrdinalIgnoreCase) || string.Equals(channel.MembershipType, "Shared", StringComparison.OrdinalIgnoreCase);
          if (!_sourceChannelToSpaceMapping.TryGetValue(channel.Id, out string value))
          {
            string message = "Unable to resolve mapping between source channel with Id " + channel.Id + " and destination Space. Cannot finalize Space";
            _logger.Trace(message);
            ItemResult.SaveOtherImportResult(_configuration, _userStatistics, channel.Id, _userId, message, null, ItemResult.RESULT_FAILURE);
            continue;
          }

          if (!TryDetermineSpaceManager(channel, group, out string warningMessages))
          {
            _logger.Warn(warningMessages);
          }

          if (!GoogleSpacesHelper.FinalizeSpace(_botServiceWrapper, channel.Id, value))
          {
            _logger.Trace("Unable to finalize space in import mode with name {space.DisplayName}", value);
            ItemResult.SaveOtherImportResult(_configuration, _userStatistics, channel.Id, _userId, value, null, ItemResult.RESULT_FAILURE);
            continue;
          }

          InternalTeamChannelToSpaceMapping internalTeamChannelToSpaceMapping = new InternalTeamChannelToSpaceMapping(_configuration, _userId);
          if (!_dbAccess.Load(internalTeamChannelToSpaceMapping, channel.Id + "_" + value))
          {
            throw new GoogleImporterException($"Unable to load mapping for channel with Id {channel.Id} and space with Id {value} from database");
          }

          // The finalize date saved here is later read by ProvisionGroup, so messages are filtered
          // against it instead of the configured from-date.
          internalTeamChannelToSpaceMapping.IsFinalized = true;
          internalTeamChannelToSpaceMapping.FinalizedDate = DateTime.UtcNow;
          _dbAccess.Save(internalTeamChannelToSpaceMapping);
          UpdateSpacePermissions(group, isSenderMemberPermissionsNeeded, channel, value);
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error finalizing spaces import for Team {group.Team.DisplayName}", group.Team.DisplayName);
      }
    }

    /// <summary>
    /// Builds the member list for the space and passes it to CreateMemberPermission. Channel
    /// members with the "owner" role become "OWNER" and all others get an empty type. When channel
    /// members are not needed, the group's own member list is used directly.
    /// </summary>
    private void UpdateSpacePermissions(InternalO365Group group, bool isSenderMemberPermissionsNeeded, ChannelModel currentChannel, string spaceId)
    {
      List<InternalSystemGroupMember> list = [];
      if (isSenderMemberPermissionsNeeded)
      {
        foreach (ChannelMemberModel channelMember in currentChannel.ChannelMembers)
        {
          string memberType = (channelMember.Roles.Any((string a) => a.Equals("owner")) ? "OWNER" : string.Empty);
          list.Add(new InternalSystemGroupMember
          {
            MemberId = channelMember.Email,
            GroupId = group.Id,
            MemberType = memberType
          });
        }
      }
      else
      {
        list = group.Members;
      }

      CreateMemberPermission(spaceId, list);
    }

    /// <summary>
    /// Imports the exported messages of one channel into its mapped space. A channel without a
    /// mapping is skipped with a warning. A missing mapping row, or any other error, is logged and
    /// ends the import for this channel without rethrowing.
    /// </summary>
    public void ProvisionGroup(string channelId, List<string> exportedChatMessageIds, string importUserId, GoogleDriveFileImporter driveFileImporter = null)
    {
      ThrowIf.Argument.IsEmpty(channelId, "channelId");
      ThrowIf.Argument.IsNull(exportedChatMessageIds, "exportedChatMessageIds");
      if (!exportedChatMessageIds.Any())
      {
        _logger.Trace("No messages to import for channel with Id {channelId}", channelId);
        return;
      }

      _userStatistics.UpdateStatus("Importing Space Messages...");
      if (!_sourceChannelToSpaceMapping.TryGetValue(channelId, out string spaceName))
      {
        _logger.Warn("Unable to resolve mapping between source channel with Id {channel.Id} and destination Space. Cannot migrate Space messages", channelId);
        return;
      }

      try
      {
        InternalTeamChannelToSpaceMapping internalTeamChannelToSpaceMapping = new InternalTeamChannelToSpaceMapping(_configuration, _userId);
        DateTime? finalizeDate;
        DateTime? chatMessagesFromDate;
        bool? isFinalized;
        // The finalize date, from-date and finalized flag are read from the stored row, not from
        // configuration, and apply to every message of this channel.
        if (_dbAccess.Load(internalTeamChannelToSpaceMapping, channelId + "_" + spaceName))
        {
          finalizeDate = internalTeamChannelToSpaceMapping.FinalizedDate;
          chatMessagesFromDate = internalTeamChannelToSpaceMapping.ChatMessagesFromDate;
          isFinalized = internalTeamChannelToSpaceMapping.IsFinalized;
          _logger.Trace("Space loaded: {InternalMapping}", internalTeamChannelToSpaceMapping);
        }
        else
        {
          throw new GoogleImporterException(channelId + "_" + spaceName + " could not be loaded");
        }

        List<InternalChatMessage> rootMessages = [];
        List<InternalChatMessage> replies = [];
        // Reads up to 1000 existing messages, newest first, into _spaceMessageCache.
        // ImportMessageToSpace relies on that cache to skip messages already present.
        _botServiceWrapper.GetSpaceMessages(spaceName, _spaceMessageCache, null, 1000, "createTime DESC");
        // Messages whose export record cannot be loaded come back as null and are dropped.
        foreach (InternalChatMessage item in from GetExportedChatMessageFromDb in exportedChatMessageIds.Select(LoadInternalChatMessage)
                                             where GetExportedChatMessageFromDb != null
                                             select GetExportedChatMessageFromDb)
        {
          // A ReplyToId of "root", compared case-insensitively, marks a thread-starting message.
          // Every other value is a parent message id.
          if (string.Equals(item.ReplyToId, "root", StringComparison.OrdinalIgnoreCase))
          {
            rootMessages.Add(item);
          }
          else
          {
            replies.Add(item);
          }
        }

        // All root messages are imported before any reply, so their thread names are already in
        // _parentMessageIdLookup when replies are resolved.
        foreach (InternalChatMessage rootMessage in rootMessages)
        {
          string messageIdentifier = _spaceMessageBuilder.BuildSpaceMessageIdentifier(rootMessage.Id);
          ImportMessageToSpace(rootMessage, spaceName, messageIdentifier, channelId, importUserId, finalizeDate, chatMessagesFromDate, isFinalized, null, driveFileImporter);
        }

        foreach (InternalChatMessage reply in replies)
        {
          string replyIdentifier = _spaceMessageBuilder.BuildSpaceMessageIdentifier(reply.Id);
          // If the parent's thread is not found, threadName stays null and the reply is still
          // imported, but not as part of that thread.
          if (!_parentMessageIdLookup.TryGetValue(reply.ReplyToId, out var threadName))
          {
            _logger.Trace("Unable to resolve thread Id for message with internal Id {internalMessageId}", replyIdentifier);
          }

          ImportMessageToSpace(reply, spaceName, replyIdentifier, channelId, importUserId, finalizeDate, chatMessagesFromDate, isFinalized, threadName, driveFileImporter);
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error importing messages into space with Id {spaceName}", spaceName);
      }
    }

    /// <summary>
    /// Returns the existing space for a channel or creates one in import mode, and records the
    /// result. When the mapping holds a space name, the space is read with the import service
    /// account's wrapper. If the Chat app is not a member of the space, it is read again with the
    /// manager wrapper. It returns null when that service account has no wrapper or when any error
    /// is caught.
    /// </summary>
    private Space GetOrCreateSpaceInImportMode(ChannelModel channel)
    {
      string spaceDisplayName = _spaceMessageBuilder.BuildSpaceDisplayName(_userId, channel.DisplayName);
      try
      {
        // With no mapping, spaceName stays null, so the lookup is skipped and a new space is
        // created.
        if (!_sourceChannelToSpaceMapping.TryGetValue(channel.Id, out string spaceName))
        {
          _logger.Trace("Unable to resolve mapping between source channel with Id {channel.Id} and destination Space. Cannot create Space in import mode", channel.Id);
        }

        Space space = null;
        if (!string.IsNullOrEmpty(spaceName))
        {
          if (!_cachedHangoutWrappers.TryGetValue(_configuration.ImportGoogleServiceAccountEmail, out var service))
          {
            _logger.Trace("Unable to resolve service for user {_configuration.ImportGoogleServiceAccountEmail}", _configuration.ImportGoogleServiceAccountEmail);
            return null;
          }

          try
          {
            space = service.GetSpace(spaceName, false);
          }
          catch (GoogleApiException exception)
          {
            if (exception.Message.Contains("This Chat app is not a member of this space"))
            {
              space = _botServiceWrapper.GetSpace(spaceName, false);
            }
            else if (exception.HttpStatusCode != System.Net.HttpStatusCode.NotFound)
            {
              // A space that is no longer found is created again below; any other error ends
              // this channel, so no second space is made for it.
              throw;
            }
          }
        }

        if (space != null)
        {
          _logger.Trace("Space with id {spaceName} already exists. Skipping creation.", spaceDisplayName);
          ItemResult.SaveOtherImportResult(_configuration, _userStatistics, channel.Id, _userId, spaceDisplayName, null, ItemResult.RESULT_SUCCESS_EXISTS);
          return space;
        }

        // The space is created through the manager wrapper chosen by TryDetermineSpaceManager.
        // Only a successful creation adds the new name to the mapping; otherwise a failure result
        // is saved and null is returned.
        Space newSpace = _spaceMessageBuilder.BuildSpaceFromTeamChannel(_userId, channel, true);
        Space createdSpace = _botServiceWrapper.CreateSpace(newSpace);
        int resultCode = ItemResult.RESULT_FAILURE;
        if (createdSpace != null)
        {
          _sourceChannelToSpaceMapping.Add(channel.Id, createdSpace.Name);
          resultCode = ItemResult.RESULT_SUCCESS;
        }

        ItemResult.SaveOtherImportResult(_configuration, _userStatistics, channel.Id, _userId, spaceDisplayName, null, resultCode);
        return createdSpace;
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error Getting or Creating space from channel with Id '{channel.Id}'", channel.Id);
        ItemResult.SaveOtherImportResult(_configuration, _userStatistics, channel.Id, _userId, spaceDisplayName, ex, ItemResult.RESULT_FAILURE);
        return null;
      }
    }

    /// <summary>
    /// Adds each reaction of the Teams message to the created Chat message, acting as the reacting
    /// user. A reaction is skipped when the builder returns null or when that user has no cached
    /// wrapper. An exception for one reaction is logged as a warning and the others still run.
    /// </summary>
    private void HandleMessageReactions(InternalChatMessage messageFromDb, string addedMessageName)
    {
      if (messageFromDb.Reactions.Count <= 0)
      {
        return;
      }

      foreach (ChannelMessageReaction reaction in messageFromDb.Reactions)
      {
        try
        {
          Reaction reaction2 = _spaceMessageBuilder.BuildMessageReaction(_configuration, reaction, _usersWithWorkspace);
          if (reaction2 == null)
          {
            continue;
          }

          // The reacting user's id is treated as an address and mapped to the destination domain,
          // since wrappers are keyed by destination emails.
          string impersonatedUserEmail = reaction?.User?.Id;
          DomainReplacer.ReplaceDomainAddreses(ref impersonatedUserEmail, DomainReplacementType.Destination, _configuration);
          if (!_cachedHangoutWrappers.TryGetValue(impersonatedUserEmail, out var value))
          {
            continue;
          }

          Reaction reaction3 = value.CreateSpaceMessageReaction(reaction2, addedMessageName);
          if (reaction3 == null)
          {
            _logger.Trace("Unable to create reaction {reaction} for message with name {messageName}", reaction, addedMessageName);
          }
        }
        catch (Exception ex)
        {
          _logger.Warn("Error creating reaction {reaction} for message with name {messageName}. The message was : {ExMessage}", reaction, addedMessageName, ex.Message);
        }
      }
    }

    /// <summary>
    /// Finds the migrated document record for each attachment. If a record is missing, it blocks
    /// the current thread for 10 seconds and tries once more; an attachment still missing is left
    /// out of the result. Any exception makes the method return null instead of a partial list.
    /// </summary>
    private List<InternalDocumentRecord> ProcessMessageAttachments(List<ChatAttachment> attachments, string userId)
    {
      try
      {
        _logger.Trace("Processing message attachments");
        List<InternalDocumentRecord> list = [];
        foreach (ChatAttachment attachment in attachments)
        {
          InternalDocumentRecord internalDocumentRecord = InternalDocumentRecord.TryFindExistingMigratedDocument(_configuration, userId, attachment.Id);
          if (internalDocumentRecord == null)
          {
            _logger.Trace("Unable to locate file with Id {attachment.Id}. Waiting 10 seconds", attachment.Id);
            System.Threading.Thread.CurrentThread.Join(10000);
            internalDocumentRecord = InternalDocumentRecord.TryFindExistingMigratedDocument(_configuration, userId, attachment.Id);
            _logger.Trace("Unable to locate file with Id {attachment.Id}.", attachment.Id);
            if (internalDocumentRecord == null)
            {
              continue;
            }
          }

          list.Add(internalDocumentRecord);
        }

        return list;
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error loading document records for user with Id {_userId}", [userId]);
        return null;
      }
    }

    /// <summary>
    /// Rebuilds the channel-to-space dictionary from every mapping row of this user. Rows that fail
    /// to load are logged and skipped. Only called while the dictionary is empty.
    /// </summary>
    private void InitialiseSourceSpaceMapping()
    {
      foreach (TableEntry tableEntry in _dbAccess.GetEntries("UserId", _userId))
      {
        InternalTeamChannelToSpaceMapping internalTeamChannelToSpaceMapping = new InternalTeamChannelToSpaceMapping(_configuration, _userId);
        if (!_dbAccess.Load(internalTeamChannelToSpaceMapping, tableEntry.Id))
        {
          _logger.Trace("Unable to load mapping with Id {entry.Id}", tableEntry.Id);
        }
        else
        {
          _sourceChannelToSpaceMapping.Add(internalTeamChannelToSpaceMapping.ChannelId, internalTeamChannelToSpaceMapping.SpaceName);
        }
      }
    }

    /// <summary>
    /// Loads one exported chat message for this user by id. ProvisionGroup treats a null result as
    /// not found and drops it.
    /// </summary>
    private InternalChatMessage LoadInternalChatMessage(string chatMessageId)
    {
      return GoogleSpacesHelper.LoadInternalChatMessage(_configuration, _userId, chatMessageId);
    }
  }
}
