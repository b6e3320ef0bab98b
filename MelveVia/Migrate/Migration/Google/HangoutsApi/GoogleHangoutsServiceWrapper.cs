/*
 * Wraps the Google Chat API service for one user so that migration code can list, read, create,
 * change and delete spaces, members, messages, reactions, custom emojis and attachments. The
 * constructor fixes the identity (bot, import-mode or admin) once, and every request built from
 * the shared service runs as that identity. Synchronous calls go through the ExecuteWithRetry
 * extension with the shared configuration. The async attachment and import-finish calls instead go
 * through one shared retry executor that wraps a private worker method. List methods loop on
 * NextPageToken until it comes back empty, collecting every page before returning.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using Google.Apis.Drive.v2.Data;
using Google.Apis.HangoutsChat.v1;
using Google.Apis.HangoutsChat.v1.Data;
using Google.Apis.Download;
using Google.Apis.Requests;
using Google.Apis.Upload;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Google = Google.Apis.HangoutsChat.v1.Data;
using CreateRequest = Google.Apis.HangoutsChat.v1.SpacesResource.MessagesResource.CreateRequest;

namespace MelveVia.Migrate.Migration.Google.HangoutsApi
{
    public class GoogleHangoutsServiceWrapper : IGoogleHangoutsServiceWrapper
    {
        private readonly Configuration _configuration;

        private readonly HangoutsChatService _service;

        private readonly RetryExecuterBase _retryExecuterBase;
        private readonly bool _isImportModeSpace;
        private readonly bool _isAdmin;
        private readonly bool _isBot;
        private readonly string _userEmail;
        private readonly Logger _logger;

        private readonly Dictionary<string, CustomEmoji> _customEmojisCache;

        private readonly object _createEmojiLockObject;

        /// <summary>
        /// A Chat client for the user: as a bot (the service account itself), in import mode, or as
        /// an administrator, as the flags say.
        /// </summary>
        public GoogleHangoutsServiceWrapper(Configuration configuration, string userEmail, bool export, bool isBot = false, bool isImportMode = false, bool isAdmin = false)
        {
            // The configuration is required because the service factory, the retry settings and
            // every ExecuteWithRetry call all read from it.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _configuration = configuration;
            _userEmail = userEmail;
            _isBot = isBot;
            _isImportModeSpace = isImportMode;
            _isAdmin = isAdmin;
            _logger = LogManager.GetLogger(nameof(GoogleHangoutsServiceWrapper));
            // The flags are fixed here, so one instance cannot switch identity; a differently
            // privileged client needs a new wrapper.
            _service = new GoogleServiceFactory(configuration).HangoutsService(userEmail, export, isBot, isImportMode, isAdmin);
            // One retry executor is shared by the upload, download and import-finish calls. It is
            // built from the configured retry count and two fixed values.
            _retryExecuterBase = new RetryExecuterBase(new RetryExecuterManualConfiguration(configuration.GMailRetryCount, 1000, 10000));
            _customEmojisCache = new Dictionary<string, CustomEmoji>(StringComparer.OrdinalIgnoreCase);
            _createEmojiLockObject = new object();
        }

        public bool IsAdmin
        {
            get { return _isAdmin; }
        }
        public bool IsBot
        {
            get { return _isBot; }
        }
        public string UserEmail
        {
            get { return _userEmail; }
        }

        public List<Google::Space> GetSpaces()
        {
            _logger.Trace("Get Spaces for user {UserEmail}", UserEmail);
            var result = new List<Google::Space>();
            // Paging reuses one request object: each pass copies the returned NextPageToken into
            // it, and an empty or null token ends the loop.
            SpacesResource.ListRequest request = _service.Spaces.List();
            do
            {
                ListSpacesResponse response = request.ExecuteWithRetry(_configuration);
                // A page with a null or empty Spaces list adds nothing, but its token is still
                // followed.
                if (response.Spaces != null && response.Spaces.Any())
                {
                    result.AddRange(response.Spaces);
                }
                request.PageToken = response.NextPageToken;
            }
            while (!string.IsNullOrEmpty(request.PageToken));
            _logger.Trace("Obtained {ResultCount} Spaces for email: {UserEmail}", result.Count, UserEmail);
            return result;
        }

        public Google::Space GetSpace(string spaceName, bool useAdminAccess = false)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _logger.Trace("Getting space with Id {spaceName}", spaceName);
            SpacesResource.GetRequest request = _service.Spaces.Get(spaceName);

            // Admin access is only switched on when asked; otherwise the flag stays unset and the
            // lookup runs with the caller's own rights.
            if (useAdminAccess)
            {
                request.UseAdminAccess = true;
            }
            return request.ExecuteWithRetry(_configuration);
        }

        public void GetSpaceMessages(string spaceName, IDictionary<string, Google::Message> messages, string filter, int pageSize = 1000, string orderBy = "createTime DESC")
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsNull(messages, nameof(messages));
            _logger.Trace("Clearing {MessagesCount} messages", messages.Count);
            // The caller's dictionary is cleared first, so it ends up holding exactly the messages
            // of this call and nothing from earlier calls.
            messages.Clear();
            int pageIndex = 0;
            _logger.Trace("Getting messages in Space '{spaceName}'. Page: {pageIndex}", spaceName, pageIndex);
            SpacesResource.MessagesResource.ListRequest request = _service.Spaces.Messages.List(spaceName);
            // Deleted messages are left out of the result.
            request.ShowDeleted = false;
            // Only sizes from 1 to 1000 are sent. For example 0, -1 or 5000 leave PageSize unset,
            // and the server's default page size applies.
            if (pageSize > 0 && pageSize < 1001)
            {
                request.PageSize = pageSize;
            }
            if (!string.IsNullOrEmpty(orderBy))
            {
                request.OrderBy = orderBy;
            }
            if (!string.IsNullOrEmpty(filter))
            {
                request.Filter = filter;
            }

            // The first page is fetched before the loop, so the loop only runs while a further
            // page token exists.
            Google::ListMessagesResponse resp = request.ExecuteWithRetry(_configuration);
            if (resp.Messages != null)
            {
                foreach (Google::Message? item in resp.Messages)
                {
                    // Keys come from GetMessageKey. A second message with the same key makes Add
                    // throw, which stops the whole listing.
                    messages.Add(GetMessageKey(item), item);
                }
            }
            while (!string.IsNullOrEmpty(resp.NextPageToken))
            {
                pageIndex++;
                _logger.Trace("Getting more messages in Space '{spaceName}'. Page: {pageIndex}", spaceName, pageIndex);
                request.PageToken = resp.NextPageToken;
                resp = request.ExecuteWithRetry(_configuration);
                // A later page with no messages only logs a warning; its token is still followed
                // by the loop condition.
                if (resp.Messages == null)
                {
                    _logger.Warn("Messages is null");
                }
                else
                {
                    foreach (Google::Message item in resp.Messages)
                    {
                        messages.Add(GetMessageKey(item), item);
                    }
                }
            }
            _logger.Trace("Obtained {ResultCount} messages in Space: {spaceName}", messages.Count, spaceName);
        }

        /// <summary>
        /// Return a unique key for a message. 
        /// Key is the <see cref="Message.ClientAssignedMessageId"/> to be able to
        /// identify and retrieve the message based on the original message id in the source system.
        /// If <see cref="Message.ClientAssignedMessageId"/> is not set, use <see cref="Message.Name"/>.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static string GetMessageKey(Google::Message message)
        {
            // The client-assigned id is set from the MessageId sent by
            // CreateSpaceMessageWithMetadata. This lets a message created with a source id be
            // found again under that id, and messages without one fall back to their resource
            // name.
            string? messageKey = message.ClientAssignedMessageId;
            if (string.IsNullOrEmpty(messageKey))
            {
                messageKey = message.Name;
            }
            return messageKey;
        }

        public List<Membership> GetSpaceMembers(string spaceName, string query = null)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _logger.Trace("Get members for Space {spaceName}", spaceName);
            var result = new List<Membership>();
            SpacesResource.MembersResource.ListRequest request = _service.Spaces.Members.List(spaceName);
            // Filtering is only applied when a query is given, and admin access is set from
            // IsAdmin only in that case. A plain member listing runs with the caller's own rights.
            if (!string.IsNullOrEmpty(query))
            {
                request.UseAdminAccess = IsAdmin; // Filtering using query params only works for admins        
                request.Filter = query;
            }
            // Group memberships and pending invitations are included, so the result is more than
            // just the joined users.
            request.ShowGroups = true;
            request.ShowInvited = true;
            do
            {
                ListMembershipsResponse response = request.ExecuteWithRetry(_configuration);
                if (response.Memberships != null && response.Memberships.Any())
                {
                    result.AddRange(response.Memberships);
                }
                request.PageToken = response.NextPageToken;
            }
            while (!string.IsNullOrEmpty(request.PageToken));
            _logger.Trace("Obtained {ResultCount} Memberships for Space: {spaceName}", result.Count, spaceName);
            return result;
        }

        public Google::Space SetupSpace(Google::Space space, List<Membership> memberships)
        {
            ThrowIf.Argument.IsNull(space, nameof(space));
            ThrowIf.Argument.IsNull(memberships, nameof(memberships));
            _logger.Trace("Setup Direct Message Space with {memberships.Count} members", memberships.Count);
            // The space and its initial memberships go out in one setup request rather than a
            // create followed by separate adds.
            var body = new SetUpSpaceRequest()
            {
                Space = space,
                Memberships = memberships                
            };
            SpacesResource.SetupRequest request = _service.Spaces.Setup(body);
            return request.ExecuteWithRetry(_configuration);            
        }

        public Google::Space CreateSpace(Google::Space body)
        {
            ThrowIf.Argument.IsNull(body, nameof(body));
            // The case-insensitive parse of SpaceType only chooses which trace line is written. A
            // null SpaceType, or any type other than Space, logs as a group space.
            if (body?.SpaceType != null && Enum<SpaceType>.Parse(body.SpaceType, true) == SpaceType.Space)
            {
                _logger.Trace("Creating Space {spaceName}", body.DisplayName);
            }
            else
            {
                _logger.Trace("Creating Group Space");
            }            
            SpacesResource.CreateRequest request = _service.Spaces.Create(body);
            // Unlike most calls here, this one hands BadRequest and ReturnBehaviour.Throw to the
            // retry extension.
            return request.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.BadRequest }, ReturnBehaviour.Throw);
        }

        public Google::Message CreateSpaceMessage(Google::Message message, string spaceName, ChatNotificationType notificationType = ChatNotificationType.None)
        {
            ThrowIf.Argument.IsNull(message, nameof(message));
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _logger.Trace("Creating message in space {spaceName}", spaceName);
            CreateRequest request = _service.Spaces.Messages.Create(message, spaceName);            
            // A null ThreadReply counts as not a reply when the notification option is worked out.
            ApplyNotificationOptions(request, notificationType, message.ThreadReply.GetValueOrDefault(), spaceName);
            return request.ExecuteWithRetry(_configuration);
        }

        public Google::Message CreateSpaceMessageWithMetadata(Google::Message message, string spaceName, string metadata, bool isReply = false, ChatNotificationType notificationType = ChatNotificationType.None)
        {
            ThrowIf.Argument.IsNull(message, nameof(message));
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsEmpty(metadata, nameof(metadata));
            _logger.Trace("Creating message in space {spaceName} with the assigned id {metadata}", spaceName, metadata);
            // For a reply, REPLYMESSAGEORFAIL makes the API fail the create when the thread cannot
            // be found, instead of starting a new thread. A non-reply leaves the option
            // unspecified.
            CreateRequest.MessageReplyOptionEnum replyOption = isReply
                ? CreateRequest.MessageReplyOptionEnum.REPLYMESSAGEORFAIL
                : CreateRequest.MessageReplyOptionEnum.MESSAGEREPLYOPTIONUNSPECIFIED;

            CreateRequest request = _service.Spaces.Messages.Create(message, spaceName);
            request.MessageReplyOption = replyOption;
            request.MessageId = metadata; // Custom ID assigned, so it's easier to find it later
            // Here the isReply argument, not message.ThreadReply, decides how the notification
            // option is resolved.
            ApplyNotificationOptions(request, notificationType, isReply, spaceName);
            return request.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.BadRequest }, ReturnBehaviour.Throw);
        }

        private void ApplyNotificationOptions(CreateRequest request, ChatNotificationType notificationType, bool isReply, string spaceName)
        {
            // The resolver gets the requested type, whether the message is a reply, and whether
            // this client is in import mode. A null result means no notification option is sent at
            // all.
            CreateRequest.CreateMessageNotificationOptionsNotificationTypeEnum? resolvedNotificationType = ChatNotificationOptionResolver.Resolve(notificationType, isReply, _isImportModeSpace);
            if (!resolvedNotificationType.HasValue)
            {
                // The two log branches only explain the most common null results. Any type other
                // than None under import mode logs at trace level, and Silent on a reply logs a
                // warning. Other null results leave the request unchanged without a log entry.
                if (notificationType != ChatNotificationType.None && _isImportModeSpace)
                {
                    _logger.Trace("Notification options are not supported for import-mode spaces. Falling back to default notification behaviour for space {spaceName}", spaceName);
                }
                else if (notificationType == ChatNotificationType.Silent && isReply)
                {
                    _logger.Warn("Silent notification is not supported for thread replies. Falling back to default notification behaviour for space {spaceName}", spaceName);
                }
                return;
            }

            // Setting the option only when it was resolved keeps the API default behaviour for
            // every case the resolver rejects.
            request.CreateMessageNotificationOptionsNotificationType = resolvedNotificationType;
        }

        public async Task<AttachmentDataRef> UploadAttachment(string fileName, string spaceName, Stream stream, string contentType = null)
        {
            ThrowIf.Argument.IsEmpty(fileName, nameof(fileName));
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            _logger.Debug("Uploading attachment with name {fileName} to space with id {spaceName}", fileName, spaceName);
            // The same stream instance is handed to every attempt, moved back to its starting
            // position first when it can seek.
            long startPosition = stream.CanSeek ? stream.Position : 0;
            // Each retry attempt calls UploadAttachmentInternal again with the same stream. For
            // example, a stream starting at position 100 that a failed attempt read to its end is
            // moved back to 100 before the next try. A non-seekable stream is not rewound, so a
            // retry sees only what is left of it.
            return await _retryExecuterBase.ExecuteAsync(() =>
            {
                if (stream.CanSeek)
                {
                    stream.Position = startPosition;
                }
                return UploadAttachmentInternal(fileName, spaceName, stream, contentType);
            }, nameof(UploadAttachmentInternal));
        }

        public async Task<Stream> DownloadAttachment(string resourceName)
        {
            ThrowIf.Argument.IsEmpty(resourceName, nameof(resourceName));
            _logger.Debug("Downloading attachment with id {resourceName}", resourceName);
            // Each retry attempt starts a fresh download into a new temp file; a failed attempt
            // disposes its own stream before the retry.
            return await _retryExecuterBase.ExecuteAsync(() => DownloadAttachmentInternal(resourceName), nameof(DownloadAttachmentInternal));
        }

        public async Task<string> FinalizeImportModeSpace(string spaceName)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            // The retry executor runs the raw POST again after any failed attempt, since a
            // non-success status is turned into an exception.
            return await _retryExecuterBase.ExecuteAsync(() => FinalizeImportModeSpaceInternal(spaceName), nameof(FinalizeImportModeSpaceInternal));
        }

        public Google::Reaction CreateSpaceMessageReaction(Google::Reaction reaction, string messageId)
        {
            ThrowIf.Argument.IsNull(reaction, nameof(reaction));
            ThrowIf.Argument.IsEmpty(messageId, nameof(messageId));
            // The messageId argument is passed straight to the API as the parent message resource
            // name.
            return _service.Spaces.Messages.Reactions.Create(reaction, messageId).ExecuteWithRetry(_configuration);
        }

        public List<Google::Space> Search(string query, int pageSize = -1, bool isTestConnection = false)
        {
            ThrowIf.Argument.IsEmpty(query, nameof(query));
            _logger.Trace("Searching for Spaces using query {query}", query);
            var result = new List<Google::Space>();
            SpacesResource.SearchRequest request = _service.Spaces.Search();
            request.Query = query;
            // Admin access is always requested here, whatever IsAdmin says, so the search covers
            // spaces the caller is not a member of.
            request.UseAdminAccess = true; // We're connecting as admin app credentials.. so let's connect as admin to see all spaces
            // Values below 1 leave PageSize unset, so the default of -1 means the server's own
            // page size.
            if (pageSize >= 1)
            {
                request.PageSize = pageSize;
            }
            do
            {
                SearchSpacesResponse response = request.ExecuteWithRetry(_configuration);
                if (response.Spaces != null && response.Spaces.Any())
                {
                    result.AddRange(response.Spaces);
                }
                // A test connection returns after the first page, which is enough to show the call
                // works, no matter how many spaces match.
                if (isTestConnection)
                {
                    // Skip paging during test connection
                    break;
                }
                request.PageToken = response.NextPageToken;
            }
            while (!string.IsNullOrEmpty(request.PageToken));
            _logger.Trace("Obtained {ResultCount} Spaces using query: {query}", result.Count, query);
            return result;
        }

        private async Task<string> FinalizeImportModeSpaceInternal(string spaceName)
        {
            // The call goes through the service's own HttpClient, so it carries the same
            // credentials as the other requests. The space name is put straight into the URL path,
            // so it must be a full resource name.
            HttpResponseMessage response = await _service.HttpClient.PostAsync($"https://chat.googleapis.com/v1/{spaceName}:completeImport", null);
            string content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // A non-success status becomes an HttpRequestException that includes the status
                // and response body. On success the raw response body is returned to the caller
                // unparsed.
                throw new HttpRequestException($"Failed to finalize space with Id {spaceName}. Status code: {response.StatusCode}. Error: {content}");
            }
            return content;
        }

        private async Task<AttachmentDataRef> UploadAttachmentInternal(string fileName, string spaceName, Stream stream, string contentType)
        {
            var body = new UploadAttachmentRequest { Filename = fileName };
            MediaResource.UploadMediaUpload request = _service.Media.Upload(body, spaceName, stream, contentType);
            // A failed upload status is turned back into its exception so the retry executor can
            // see it and try again.
            IUploadProgress response = await request.UploadAsync();
            if (response.Status == UploadStatus.Failed)
            {
                throw response.Exception;
            }
            // Only the attachment data reference from the response body is returned; later message
            // creation uses it to point at the uploaded file.
            return request.ResponseBody.AttachmentDataRef;
        }

        private async Task<Stream> DownloadAttachmentInternal(string resourceName)
        {
            ThrowIf.Argument.IsEmpty(resourceName, nameof(resourceName));

            _logger.Trace("Starting download for resource: {ResourceName}", resourceName);

            // Downloads are written to a temp file from the configured storage context rather than
            // kept in memory.
            string tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            IHashedStream fileStream = null;

            try
            {
                MediaResource.DownloadRequest request = _service.Media.Download(resourceName);
                // 10 * 1024 * 1024 gives chunks of 10,485,760 bytes per ranged request.
                request.MediaDownloader.ChunkSize = 10 * 1024 * 1024; // 10 MB  chunks

                _logger.Trace("Sending download request to Hangouts API.");

                // The wrapper computes a hash of the content as it is written, using a hash type
                // and import type picked from the configuration.
                fileStream = new HashedResettableCryptoStreamWrapper(
                    tempFile,
                    FileHashUtils.GetType(_configuration.MigrationPlatform),
                    FileHashUtils.GetImportType(_configuration));
                IDownloadProgress progress = await request.DownloadAsync(fileStream.Stream);

                // The stream is rewound before the status check so the caller reads it from the
                // first byte.
                fileStream.Stream.Seek(0, SeekOrigin.Begin);

                if (progress.Status == DownloadStatus.Failed)
                {
                    _logger.Error(progress.Exception, "Download failed for resource: {ResourceName}", resourceName);
                    // This throw is caught by the catch below, which logs it a second time and
                    // disposes the stream before rethrowing.
                    throw progress.Exception;
                }

                _logger.Trace("Download succeeded for resource: {ResourceName}", resourceName);

                if (fileStream.Stream.CanSeek)
                {
                    _logger.Trace("Downloaded stream length: {Length} bytes", fileStream.Stream.Length);

                    // 200L * 1024 * 1024 is 209,715,200 bytes. A larger download is only logged as
                    // a warning and is still returned.
                    const long maxSafeSize = 200L * 1024 * 1024; // 200MB
                    if (fileStream.Stream.Length > maxSafeSize)
                    {
                        _logger.Warn("Downloaded stream exceeds 200MB: {Length} bytes", fileStream.Stream.Length);
                    }
                }
                else
                {
                    _logger.Warn("Downloaded stream is not seekable. Length cannot be verified.");
                }

                // The caller now owns the returned stream and must dispose it.
                return fileStream.Stream;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error downloading attachment: {ResourceName}", resourceName);
                // Disposing here releases the temp file handle from a failed attempt before the
                // exception reaches the retry executor.
                fileStream?.Stream?.Dispose();
                throw;
            }
        }

        public List<CustomEmoji> ListCustomEmojis()
        {
            _logger.Trace("List custom emojis");
            var result = new List<CustomEmoji>();
            CustomEmojisResource.ListRequest request = _service.CustomEmojis.List();
            do
            {
                ListCustomEmojisResponse response = request.ExecuteWithRetry(_configuration);
                if (response.CustomEmojis != null && response.CustomEmojis.Any())
                {
                    result.AddRange(response.CustomEmojis);
                }
                request.PageToken = response.NextPageToken;
            }
            while (!string.IsNullOrEmpty(request.PageToken));
            _logger.Trace("Obtained {ResultCount} custom emojis", result.Count);
            return result;
        }

        public CustomEmoji GetCustomEmoji(string emojiName)
        {
            ThrowIf.Argument.IsEmpty(emojiName, nameof(emojiName));
            _logger.Trace("Getting custom emoji with Name {emojiName}", emojiName);
            return _service.CustomEmojis.Get(emojiName).ExecuteWithRetry(_configuration);
        }

        /// <summary>
        /// Create custom emoji synchronously.
        /// WORKAROUND: Use sync instead of async https://support.google.com/a/forum/AAAAYqoSJyo2mtcAIyhKkU/?hl=en
        /// </summary>
        public CustomEmoji CreateEmoji(CustomEmoji emoji)
        {
            ThrowIf.Argument.IsNull(emoji, nameof(emoji));
            // The image is fetched synchronously from the emoji's temporary URI and sent to the
            // API as Base64 file content.
            string fileContent = Convert.ToBase64String(
                TaskHelper.ExecuteSyncTask(() => HttpClientProvider.Client.GetByteArrayAsync(emoji.TemporaryImageUri))
            );

            // Only the emoji name and the new payload are sent; any other fields of the input
            // emoji are dropped. The random GUID file name means no two uploads share a file name.
            var body = new CustomEmoji
            {
                EmojiName = emoji.EmojiName,
                Payload = new CustomEmojiPayload
                {
                    FileContent = fileContent,
                    Filename = Guid.NewGuid().ToString()
                }
            };
            return _service.CustomEmojis.Create(body).ExecuteWithRetry(_configuration);
        }

        public Membership AddSpaceMember(string spaceName, Membership membership)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsNull(membership, nameof(membership));
            var request = _service.Spaces.Members.Create(membership, spaceName);
            // Null rather than false leaves the parameter out of the request, so non-admins make
            // an ordinary member call.
            request.UseAdminAccess = _isAdmin ? true : null;
            _logger.Trace("Add member {Member} to {SpaceName}", membership.Member?.Name, spaceName);
            return request.ExecuteWithRetry(_configuration);
        }

        /// <summary>
        /// Changes the role of a member of the space.
        /// </summary>
        public Membership PatchSpaceMember(string spaceName, string memberName, Membership membership)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsEmpty(memberName, nameof(memberName));
            ThrowIf.Argument.IsNull(membership, nameof(membership));
            // The member name can be either a full resource name or a short one. For example, with
            // spaceName "spaces/A", "spaces/A/members/u1" is used as is, while "u1" becomes
            // "spaces/A/members/u1".
            var name = memberName.StartsWith(spaceName + "/", StringComparison.Ordinal) ? memberName : $"{spaceName}/members/{memberName}";
            var request = _service.Spaces.Members.Patch(membership, name);
            // The role mask means only the role field of the given membership is applied; every
            // other field in it is ignored.
            request.UpdateMask = "role";
            request.UseAdminAccess = _isAdmin ? true : null;
            return request.ExecuteWithRetry(_configuration);
        }

        public List<Reaction> GetMessageReactions(string parent)
        {
            ThrowIf.Argument.IsEmpty(parent, nameof(parent));
            var result = new List<Reaction>();
            // The parent is the full name of the message whose reactions are listed.
            var request = _service.Spaces.Messages.Reactions.List(parent);
            do
            {
                var response = request.ExecuteWithRetry(_configuration);
                if (response?.Reactions != null)
                {
                    result.AddRange(response.Reactions);
                }

                // A null response gives a null token, which ends the loop with what has been
                // collected so far.
                request.PageToken = response?.NextPageToken;
            }
            while (!string.IsNullOrEmpty(request.PageToken));

            return result;
        }

        public Membership RemoveSpaceMember(string spaceName, string memberName)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsEmpty(memberName, nameof(memberName));
            // The space prefix is always added here. For example, spaceName "spaces/A" and
            // memberName "u1" give "spaces/A/members/u1", so memberName must be the short form.
            var name = $"{spaceName}/members/{memberName}";
            _logger.Trace("Remove member: {memberName}", name);
            Membership response = _service.Spaces.Members.Delete(name).ExecuteWithRetry(_configuration);
            _logger.Trace("Removed member: {memberName}", name);
            return response;
        }

        public Google::Space UpdateSpace(string spaceName, Google::Space space, string updateMask)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            ThrowIf.Argument.IsNull(space, nameof(space));
            ThrowIf.Argument.IsEmpty(updateMask, nameof(updateMask));
            
            SpacesResource.PatchRequest request = _service.Spaces.Patch(space, spaceName);
            // The mask decides which fields of the given space are written; fields not named in it
            // are left unchanged on the server.
            request.UpdateMask = updateMask;

            return request.ExecuteWithRetry(_configuration);
        }

        /// <summary>
        /// As an administrator the space is deleted with admin access, whoever its members are.
        /// </summary>
        public void DeleteSpace(string spaceName)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            SpacesResource.DeleteRequest request = _service.Spaces.Delete(spaceName);
            // Null rather than false leaves admin access out of the request for non-admin clients,
            // so they delete with their own rights.
            request.UseAdminAccess = IsAdmin ? true : null;
            request.ExecuteWithRetry(_configuration);
            _logger.Trace("Deleted space: {spaceName}", spaceName);
        }
    }
}
