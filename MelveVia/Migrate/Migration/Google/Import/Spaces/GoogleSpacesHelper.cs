using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using InternalChatMessage = MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;
using ChatAttachment = MelveVia.Migrate.Migration.Core.InternalObjects.ChatAttachment;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    public class GoogleSpacesHelper
    {
        public GoogleSpacesHelper()
        {
        }
        private static readonly Regex SpaceNameRegex = new Regex(@"^spaces\/[^/]+$", RegexOptions.Compiled);
        private static readonly Logger Logger = LogManager.GetLogger("GoogleSpacesHelper");


        /// <summary>
        /// Makes sure that if the body and the attachment are null then there is some form of content there
        /// </summary>
        public static void EmptyMessageCheck(Message spaceMessage)
        {
            // A message counts as empty only when it has no text and also no attachments, whether
            // the attachment list is null or empty.
            if (string.IsNullOrEmpty(spaceMessage.Text) && spaceMessage.Attachment?.Any() != true)
            {
                spaceMessage.Text = "No content was found after parsing the message. The source item consisted only of HTML structure with no text, images, or attachments to process.";
            }
        }

        /// <summary>
        /// Creates an InternalDocument as a holder for the hot migration process to handle a file attachment from spaces
        /// </summary>
        public static InternalDocument BuildChatAttachmentFolder(Configuration configuration, string chatOwnerEmail, string folderName)
        {
            ThrowIf.Argument.IsEmpty(folderName, nameof(folderName));
            ThrowIf.Argument.IsEmpty(chatOwnerEmail, nameof(chatOwnerEmail));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            InternalDocument chatAttachmentFolder = new InternalDocument(configuration, chatOwnerEmail);
            // The Id and OriginalLocation both come from the owner email, so each owner has
            // exactly one attachment folder.
            chatAttachmentFolder.Id = GetChatAttachmentFolderId(chatOwnerEmail);
            chatAttachmentFolder.Title = folderName;
            chatAttachmentFolder.FileName = folderName;
            chatAttachmentFolder.FileSize = 0;
            chatAttachmentFolder.FileBytes = [];
            chatAttachmentFolder.AclList = [];
            // The folder is always created under the drive root.
            chatAttachmentFolder.ParentFolders = ["root"];
            chatAttachmentFolder.OriginalLocation = GetChatAttachmentFolderId(chatOwnerEmail);
            chatAttachmentFolder.StreamType = DocumentLocationType.ChatAttachmentFolder;
            chatAttachmentFolder.IsFolder = true;

            return chatAttachmentFolder;
        }


        /// <summary>
        /// Determines if a message should be excluded from migration based on skip date configuration
        /// </summary>
        /// <param name="createdDateTime">The message creation date</param>
        /// <param name="dateTime">The configured skip date</param>
        /// <returns>True if message should be excluded</returns>
        public static bool ShouldExcludeMessage(DateTimeOffset? createdDateTime, DateTime? dateTime)
        {
            // With no cutoff or no creation date, the message is always kept.
            if (!dateTime.HasValue || !createdDateTime.HasValue)
            {
                return false;
            }

            // Both sides are compared in UTC. A DateTime with Unspecified kind is treated as local
            // time by ToUniversalTime. A message created exactly at the cutoff is kept.
            return createdDateTime.Value.UtcDateTime < dateTime.Value.ToUniversalTime();
        }


        /// <summary>
        /// Put the attachment in the hot migration process so that it can be migrated to Google drive
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="fileName">The filename of the attachment </param>
        /// <param name="mimeType">The mime type</param>
        /// <param name="attachmentId">The Id of the attachment</param>
        /// <param name="bytes">The bytes of the file content</param>
        /// <param name="folderName">The name of the folder that will appear in Google drive under which to put the attachment</param>
        /// <param name="parentFolderId">The parent folder in drive (if under a teamdrive, the teamdrive Id)</param>
        /// <param name="importName">The import name</param>
        public static void CreateInternalDocument(Configuration configuration, string fileName, string mimeType,
            string attachmentId, byte[] bytes, string folderName, string parentFolderId, string importName)
        {
            // get the extension from the mime type!
            string extension = (string.IsNullOrEmpty(mimeType) ? string.Empty : StringUtil.GetExtensionFromMimeType(mimeType));

            InternalDocument attachmentDocument = new InternalDocument(configuration, importName);
            attachmentDocument.Id = attachmentId;
            attachmentDocument.Title = fileName;
            attachmentDocument.FolderNames = [folderName];
            attachmentDocument.OriginalLocation = attachmentId;
            attachmentDocument.OriginalUriLocation = attachmentId;
            attachmentDocument.IsFolder = false;
            attachmentDocument.Created = DateTimeUtility.EpochTime;
            attachmentDocument.LastModified = DateTimeUtility.EpochTime;
            attachmentDocument.MimeType = mimeType;
            attachmentDocument.Extension = extension;
            attachmentDocument.ParentFolders = [parentFolderId];
            // The file name is the title with the extension value appended, exactly as computed
            // above.
            attachmentDocument.FileName = fileName + extension;
            attachmentDocument.AclList = [];
            attachmentDocument.StreamType = DocumentLocationType.ChatAttachment;
            // Forced remigration combined with a random hash makes each attachment count as new
            // content on every run.
            attachmentDocument.ForceRemigration = true;
            attachmentDocument.Hash = StringUtil.SHA1(Guid.NewGuid().ToString());
            attachmentDocument.FileBytes = bytes;

            // if we are retrying a failed item the failed item retry information needs to be cleared
            attachmentDocument.FailedItemRetry = null;

            // Serialises the internal document for the hot migration process
            attachmentDocument.Save(true);
        }

        /// <summary>
        /// Get the Id of the attachment folder being the providing user
        /// </summary>
        /// <param name="userEmail">The email of the user for whom we are migrating chats</param>
        public static string GetChatAttachmentFolderId(string userEmail)
        {
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            return "%_GCAF_%_" + userEmail;
        }



        /// <summary>
        /// Keys for the cache of users and services are specific to the user and the cache name
        /// </summary>
        /// <param name="user">The user being processed</param>
        /// <param name="cacheName">The cache name</param>
        /// <param name="userId">The Id of the user</param>
        /// <returns>The key for the cache</returns>
        public static string BuildSqliteBackedDictionaryName(UserConfiguration user,
            string cacheName, string userId)
        {
            ThrowIf.Argument.IsEmpty(cacheName, nameof(cacheName));
            ThrowIf.Argument.IsNull(user, nameof(user));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            // Every field that identifies the user goes into the hash, so caches for different
            // export names, object types or Ids never share a name. The result is a fixed-length
            // SHA1 string.
            return StringUtil.SHA1(
                $"{cacheName}_{user.ExportName}_{userId}_{user.ExportObjectType}_{user.ObjectType}");
        }

        /// <summary>
        /// Initialise the cache of Google hangout services for a list of users.
        /// One is always created for the super admin
        /// </summary>
        /// <param name="cachedUserServices">The dictionary of already cached services</param>
        /// <param name="emailAddresses">The email addresses to create sevices for</param>
        /// <param name="configuration">The configuration for the migration</param>
        public static void InitialiseServicesCacheFromEmails(
            Dictionary<string, IGoogleHangoutsServiceWrapper> cachedUserServices,
            Dictionary<string, string> cachedUsersEmailAndId, List<string> emailAddresses, Configuration configuration)
        {
            ThrowIf.Argument.IsNull(emailAddresses, nameof(emailAddresses));
            ThrowIf.Argument.IsNull(cachedUserServices, nameof(cachedUserServices));
            ThrowIf.Argument.IsNull(cachedUsersEmailAndId, nameof(cachedUsersEmailAndId));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            // build user services for each user and the export admin
            try
            {
                foreach (string originalEmail in emailAddresses)
                {
                    var userEmail = originalEmail;
                    DomainReplacer.ReplaceDomainAddreses(ref userEmail, DomainReplacementType.UserEmail,
                        configuration);
                    Logger.Info("Replaced {originalEmail} > {userEmail}", originalEmail, userEmail);
                    // The cache is keyed by the original source email, while the service is built
                    // for the replaced target email. Callers therefore look up services by source
                    // address.
                    if (!cachedUserServices.ContainsKey(originalEmail))
                    {
                        Logger.Trace("Creating user service cache for user with email {userEmail}", userEmail);
                        // Target emails with no known Id fall back to a service acting as the
                        // import service account, so every source email still gets an entry.
                        if (!cachedUsersEmailAndId.TryGetValue(userEmail, out string userId))
                        {
                            Logger.Warn("Email {userEmail} could not be found.", userEmail);
                            cachedUserServices.Add(originalEmail, new GoogleHangoutsServiceWrapper(configuration,
                                configuration.ImportGoogleServiceAccountEmail, false, true,
                                true));
                        }
                        else
                        {
                            cachedUserServices.Add(originalEmail,
                                new GoogleHangoutsServiceWrapper(configuration, userEmail, false,
                                    false, true));
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Logger.Error(error, "Error creating user cache");
            }

            // The super admin is needed for cleanup and finalising the space, it should exist here as it is in all AD cache calls 
            if (!cachedUserServices.ContainsKey(configuration.ImportGoogleServiceAccountEmail))
            {
                cachedUserServices.Add(configuration.ImportGoogleServiceAccountEmail, new GoogleHangoutsServiceWrapper(configuration,
                    configuration.ImportGoogleServiceAccountEmail, false, true,
                    true));
            }

            // This is used to create users with the admin
            if (!cachedUserServices.ContainsKey(GetAdminKey(configuration.GMailAdminName)))
            {
                cachedUserServices.Add(GetAdminKey(configuration.GMailAdminName),
                    new GoogleHangoutsServiceWrapper(configuration, configuration.GMailAdminName, false,
                        false,
                        true, true));
            }
        }

        public static string GetAdminKey(string userEmail)
        {
            // For example, "admin@x" becomes "admin@x-admin".
            return userEmail + "-admin";
        }
        /// <summary>
        /// Finalize the space for import mode spaces
        /// </summary>
        /// <param name="hangoutManagerService"><see cref="IGoogleHangoutsServiceWrapper"/></param>
        /// <param name="sourceId"><see cref="string"/> The source Id of the space for logging explanations</param>
        /// <param name="spaceName">The space Id</param>
        public static bool FinalizeSpace(IGoogleHangoutsServiceWrapper hangoutManagerService, string sourceId,
            string spaceName)
        {
            ThrowIf.Argument.IsNull(hangoutManagerService, nameof(hangoutManagerService));
            ThrowIf.Argument.IsEmpty(sourceId, nameof(sourceId));
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            try
            {
                Logger.Trace("Finalizing space with Id {spaceName}", spaceName);
                var finalizerResult =
                    TaskHelper.ExecuteSyncTask(() => hangoutManagerService.FinalizeImportModeSpace(spaceName));

                // A null result is turned into an HttpRequestException so it goes through the same
                // catch path as a failed request.
                if (finalizerResult is null)
                {
                    throw new HttpRequestException("Unable to finalize space, result was null");
                }

                return true;
            }
            catch (Exception error)
            {
                if (error is HttpRequestException httpRequestException)
                {
                    // A finalize call on a space that is no longer in import mode is reported with
                    // this message text. It counts as success, so a rerun over an already
                    // finalised space does not report failure.
                    if (httpRequestException.Message.Contains(
                            "You can only use this method with import mode spaces."))
                    {
                        Logger.Warn("Space with Id {spaceName} has already been finalised", spaceName);
                        return true;
                    }
                }
                else
                {
                    // Only non-HTTP errors are logged. An HTTP error with any other message
                    // returns false without a log entry.
                    Logger.Error(error, "Unable to finalize space with Id {spaceName}", spaceName);
                }

                return false;
            }
        }

        /// <summary>
        /// Obtains the SpaceMapping from the SQLite db file for this SpaceId and UserId
        /// </summary>
        /// <param name="dbAccess">The database access class</param>
        /// <param name="sourceId">The old space Id we are migrating</param>
        /// <param name="userId">The user being migrated</param>
        /// <returns>The space mapping</returns>
        public static string GetSpaceToSpaceMappingId(IDbAccess dbAccess, string sourceId, string userId)
        {
            ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));
            ThrowIf.Argument.IsEmpty(sourceId, nameof(sourceId));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            Dictionary<string, object> criteria = new Dictionary<string, object>
            {
                { "SourceId", sourceId },
                { "UserId", userId }
            };

            // Only the first matching entry is returned, and null is returned when nothing
            // matches.
            TableEntry[] tableEntries = dbAccess.GetEntries(criteria, false);

            if (tableEntries.Length == 0)
            {
                return null;
            }
            return tableEntries[0].Id;
        }


        /// <summary>
        /// Check to see if bot is already in the space we are updating
        /// </summary>
        /// <returns>True if admin is already a part of space, false otherwise</returns>
        public static bool IsBotAlreadyMember(IList<Membership> existingMembers)
        {
            if (existingMembers == null || existingMembers.Count == 0)
            {
                return false;
            }

            // Either a member of type BOT or the fixed "users/app" member name counts as the bot.
            // Comparison ignores case, and members with no Member data are skipped.
            return existingMembers.Any(m =>
                "BOT".Equals(m.Member?.Type, StringComparison.OrdinalIgnoreCase) ||
                "users/app".Equals(m.Member?.Name, StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Get a collection of InternalSpaceMessage message id's sorted by the values of the provided sort columns
        /// </summary>
        /// <param name="configuration">The migration configuration</param>
        /// <param name="sortColumns">A collection of columns to sort the result by. This may be empty or null.</param>
        /// <param name="userId">The Id of the user being processed</param>
        /// <param name="isThreadReply">Boolean indicating that the message is a reply</param>
        /// <param name="sourceId">The id of the space the messages belong to</param>
        /// <returns>Collection of inode id's </returns>
        public static IEnumerable<string> GetInternalSpaceMessageCache(Configuration configuration,
            List<string> sortColumns, string userId, bool isThreadReply, string sourceId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(sortColumns, nameof(sortColumns));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            Dictionary<string, object> criteria = new Dictionary<string, object>
            {
                { "UserId", userId },
                { "IsThreadReply", isThreadReply },
                { "SourceId", sourceId },
            };

            // Every column sorts ascending. An empty list leaves the order to the database.
            var _sortColumns = new List<Grpc.Common.Models.SortColumn>();
            if (sortColumns != null && sortColumns.Any())
            {
                _sortColumns.AddRange(sortColumns.Select((columnName) =>
                {
                    return new Grpc.Common.Models.SortColumn()
                    {
                        ColumnName = columnName,
                        SortDirection = SortDirection.ASC,
                    };
                }));
            }

            // We use a DBAccess here to avoid creating a new instance of the serialised object and using rules specified in its save, etc
            IDbAccess msgCache = DbAccessFactory.Create(configuration, typeof(InternalSpaceMessage), userId, true, false, false);

            // Only the Ids are returned. Each message must then be loaded on its own, for example
            // through LoadInternalSpaceMessage.
            return msgCache.GetEntriesOrdered<InternalSpaceMessage>(criteria, _sortColumns).Select(tableEntry => tableEntry.Id);
        }

        /// <summary>
        /// Load an InternalSpaceMessage from cache (internally uses DbAccess)
        /// </summary>
        /// <param name="configuration">The migration configuration</param>
        /// <param name="userId">The User Id we are caching for (UserConfiguration.ExportName)</param>
        /// <param name="messageId">The message Id</param>
        /// <returns>An <see cref="InternalSpaceMessage"/> of the target message Id or null</returns>
        public static InternalSpaceMessage LoadInternalSpaceMessage(Configuration configuration, string userId, string messageId,
            IDbAccess dbAccessInternalMessage = null)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(messageId, nameof(messageId));

            var msgCache = new InternalSpaceMessage(configuration, userId, dbAccessInternalMessage);
            // A failed load is logged and returns null rather than throwing, so callers must check
            // for null.
            var msgCacheLoadResult = msgCache.Load(messageId);
            if (msgCacheLoadResult)
            {
                return msgCache;
            }
            else
            {
                Logger.Warn("Failed to load {Type} for {messageId}", nameof(InternalSpaceMessage), messageId);
                return null;
            }
        }

        /// <summary>
        /// Load an InternalChatMessage from cache
        /// </summary>
        /// <param name="configuration">The migration configuration</param>
        /// <param name="userId">The User Id we are caching for (UserConfiguration.ExportName)</param>
        /// <param name="messageId">The message Id</param>
        /// <returns>An <see cref="InternalChatMessage"/> of the target message Id or null</returns>
        public static InternalChatMessage LoadInternalChatMessage(Configuration configuration, string userId, string messageId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(messageId, nameof(messageId));

            var msgCache = new InternalChatMessage(configuration, userId);
            // A failed load is logged and returns null rather than throwing.
            var msgCacheLoadResult = msgCache.Load(messageId);
            if (msgCacheLoadResult)
            {
                return msgCache;
            }
            else
            {
                Logger.Warn("Failed to load {Type} for {messageId}", nameof(InternalChatMessage), messageId);
                return null;
            }
        }

        /// <summary>
        /// Get the first InternalSpaceMessage in the cache
        /// </summary>
        /// <param name="configuration">The migration configuration</param>
        /// <param name="userId">The User Id we are caching for (UserConfiguration.ExportName)</param>
        /// <param name="internalSpace">An internal space to identify the messages with</param>
        /// <param name="dbAccessInternalMessage">Db Access entry point for internal message operations</param>
        /// <returns>An <see cref="InternalSpaceMessage"/> that is the earliest internal space message by CreatedDateTime.</returns>
        public static InternalSpaceMessage GetFirstInternalSpaceMessage(Configuration configuration,
            string userId,
            InternalSpace internalSpace,
            IDbAccess dbAccessInternalMessage = null)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(internalSpace, nameof(internalSpace));
            // We are searching for a message that is the first text message or starts the space
            // Always use CreatedDateTime when possible since whilst the first Id is always correct, the creator may not have permission/membership to return it.

            var msgCacheId = GetInternalSpaceMessageCache(configuration,
                                         ["CreatedDateTime"], userId, false, internalSpace.SourceId).FirstOrDefault();
            if (!string.IsNullOrEmpty(msgCacheId))
            {
                return LoadInternalSpaceMessage(configuration, userId, msgCacheId, dbAccessInternalMessage);
            }
            return null;
        }

        /// <summary>
        /// Inspect the message Id and add any username to the end of it
        /// </summary>
        /// <param name="messageId">The message Id to check</param>
        /// <param name="userName">The user Id to check</param>
        /// <returns>The record Id for the message based on the message Id and user (in the case of space messages there are two from different users</returns>
        public static string BuildRecordId(string messageId, string userName)
        {
            // A null message Id is treated as an empty string. For example, ("m1", "u2") gives
            // "m1_u2", and ("m1", null) gives "m1".
            string recordIdSuffix = messageId ?? "";
            if (!string.IsNullOrEmpty(userName))
            {
                recordIdSuffix = recordIdSuffix + "_" + userName;
            }
            return recordIdSuffix;
        }

        /// <summary>
        /// Make sure the format is spaces/x
        /// </summary>
        /// <param name="exportName">The export name</param>
        /// <returns>The correct Id with prefix of the space or an argument exception with a detailed message</returns>
        public static string CheckSpaceIdFormatting(string exportName)
        {
            string adjustedId = string.Empty;
            if (exportName.Contains("spaces/"))
            {
                adjustedId = exportName;
            }

            //exportName We allow this to pass into the following statements, as it's a valid format and will be converted to spaces/spaceId
            //We also need to support the raw name or the wrong name (space/)
            string pattern = @"^space\/([^/]+)$";
            // Accepts the singular "space/ID" form and rewrites it to "spaces/ID"; e.g.
            // "space/AAA" becomes "spaces/AAA". Input already holding "spaces/" was copied above
            // and is checked as is.
            if (Regex.IsMatch(exportName, pattern))
            {
                adjustedId = Regex.Replace(exportName, pattern, "spaces/$1");
            }
            // A value containing "spaces/" passes only if it is exactly "spaces/" plus one segment
            // with no further slash. "spaces/AAA/x" fails here and falls through to the prefixing
            // step.
            if (SpaceNameRegex.IsMatch(adjustedId))
            {
                return adjustedId;
            }

            // A raw Id is prefixed, e.g. "AAA" becomes "spaces/AAA". Anything still holding a
            // slash after prefixing fails the pattern and reaches the exception.
            adjustedId = "spaces/" + exportName;
            if (SpaceNameRegex.IsMatch(adjustedId))
            {
                return adjustedId;
            }

            throw new ArgumentException($"The provided export name '{exportName}' is not a valid space identifier. It should match the pattern 'spaces/SPACE_ID' or SPACE_ID.", nameof(exportName));
        }

        public static string ConvertUserMentions(string text, Dictionary<string, string> cachedUsersEmailAndIdSource, Dictionary<string, string> cachedUsersEmailAndId, Configuration configuration, bool toText = true)
        {
            // A null source map leaves the text unchanged. The target map is read only when toText
            // is false.
            if (cachedUsersEmailAndIdSource == null) return text;
            if (string.IsNullOrEmpty(text)) return text;

            // Only numeric mentions such as "<users/123>" are rewritten; any other text stays
            // untouched.
            return Regex.Replace(
                text,
                @"<users/(\d+)>",
                match =>
                {
                    string userId = match.Groups[1].Value;
                    if (!Regex.IsMatch(userId, @"^\d+$"))
                    {
                        return match.Value;
                    }

                    // Look for exact match
                    string email = cachedUsersEmailAndIdSource
                        .FirstOrDefault(kvp => kvp.Value.Equals(userId)).Key;

                    // Text mode gives "@user:" plus the source email, or the raw numeric Id when
                    // the Id is unknown.
                    if (toText)
                    {
                        return "@user:" + (email != null ? email : userId);
                    }
                    else
                    {
                        // In mention mode the source email is mapped to the target domain and then
                        // to the target user Id. With no email, or no target match, the source Id
                        // is kept unchanged.
                        DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.UserEmail, configuration);
                        if (!string.IsNullOrEmpty(email) && cachedUsersEmailAndId.TryGetValue(email, out var userIdToOutput))
                        {
                            return "<users/" + userIdToOutput + ">";
                        }
                        else
                        {
                            return "<users/" + userId + ">";
                        }
                    }
                });
        }
    }

}
