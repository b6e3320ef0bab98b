/*
 * Exports one Google Chat space into internal objects that an importer then reads. ProcessSpace
 * looks up the space through an admin-level service and records it as an export item. It then
 * chooses a human member whose identity is used to read messages, and pages the space's messages
 * within the configured date window into a SQLite-backed store. Top-level messages are processed
 * in parallel, each adding its id to the shared InternalSpace and its statistics record under a
 * lock; the space is then saved and the monitor notified. Attachment and custom emoji bytes are
 * fetched later, on the monitor's request, through per-user service wrappers kept in a cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using Space = Google.Apis.HangoutsChat.v1.Data.Space;

namespace MelveVia.Migrate.Migration.Google.Export.Spaces;

public partial class GoogleSpacesExporter : IGoogleSpacesExporter
{
    #region Private Properties

    /// <summary>
    /// Supplies the domains, admin names, chat date window, export thread count and deprovisioning
    /// flag that every step below reads.
    /// </summary>
    private Core.Configuration _configuration;
    private string _importName;
    private readonly IUserStatistics _statistics;
    private readonly IImportMonitor _monitor;
    private static readonly Logger Log = LogManager.GetLogger("GoogleSpacesExporter");
    private UserConfiguration _userConfiguration;
    private GoogleHangoutsServiceWrapper _service; // Needs to be a member of the admin user on the destination domain.
    /// <summary>
    /// Keyed by user and direction and compared case-insensitively, so the stream getters reuse one
    /// wrapper per user even when the monitor calls them concurrently.
    /// </summary>
    private readonly ConcurrentDictionary<string, IGoogleHangoutsServiceWrapper> _serviceCache = new(StringComparer.OrdinalIgnoreCase);
    private GoogleSpacesInternalObjectBuilder _internalObjectBuilder;
    /// <summary>
    /// Guards the ItemResult saves made from the parallel message workers.
    /// </summary>
    private readonly object _statisticsLock = new();
    /// <summary>
    /// Guards _internalSpace.Messages, which the parallel workers append to.
    /// </summary>
    private readonly object _internalObjectLock = new();
    /// <summary>
    /// Keyed by email, with profiles whose Id is compared against Chat member ids to find the
    /// source admin's address.
    /// </summary>
    private Dictionary<string, UserProfile> _importUsers;
    /// <summary>
    /// Replaced by the out parameter of LoadCachedGroups in BuildObjects; the initial empty map is
    /// all the first constructor ever has.
    /// </summary>
    private IDictionary<string, string> _allGroups = new Dictionary<string, string>();
    private InternalSpace _internalSpace;
    /// <summary>
    /// Holds the fetched messages of the current space on disk under the export name, with
    /// CacheSize 0 for the in-memory cache.
    /// </summary>
    private SqliteBackedDictionary<Message> _spacePage;
    /// <summary>
    /// Chooses between the export and import domain in TestConnection.
    /// </summary>
    private readonly bool _isExport;

    #endregion

    /// <summary>
    /// Sets up only the configuration, message store and a service wrapper. Statistics, monitor,
    /// import users and the object builder stay unset, so ProcessSpace needs the other constructor.
    /// The email is checked but not stored.
    /// </summary>
    public GoogleSpacesExporter(Core.Configuration configuration, UserConfiguration user, string email,
        bool isExport = true)
    {
        ThrowIf.Argument.IsNull( configuration);
        ThrowIf.Argument.IsNull(user);
        ThrowIf.Argument.IsEmpty(email);
        _configuration = configuration;
        _userConfiguration = user;
        _spacePage = new(_configuration, _userConfiguration.ExportName, "SpaceMessages", false)
        {
            CacheSize = 0
        };

        // This wrapper acts as the export name itself, whereas BuildObjects uses the export admin
        // account.
        _service = new GoogleHangoutsServiceWrapper(configuration, _userConfiguration.ExportName, isExport, false, false, true);
        _isExport = isExport;
    }

    /// <summary>
    /// The full constructor used for a real export: it loads users and groups, builds the object
    /// builder and hooks the stream getters into the monitor.
    /// </summary>
    public GoogleSpacesExporter(Core.Configuration configuration, UserConfiguration user, IImportMonitor monitor, IUserStatistics statistics, bool isExport = true)
    {
        ThrowIf.Argument.IsNull( configuration);
        ThrowIf.Argument.IsNull(user);
        ThrowIf.Argument.IsNull(statistics);
        ThrowIf.Argument.IsNull(monitor);
        BuildObjects(configuration, user, isExport);
        _monitor = monitor;
        _statistics = statistics;
        _isExport = isExport;

        // Assign stream getters for attachment and custom emoji exports.
        if (_monitor != null)
        {
            // The monitor pulls attachment and emoji content through these delegates when it needs
            // it, rather than receiving it during export.
            _monitor.MessageAttachmentSourceStreamGetter = GetAttachmentSourceStream;
            _monitor.CustomEmojiSourceStreamGetter = GetCustomEmojiSourceStream;
        }
    }

    /// <summary>
    /// Loads users and groups once, at construction, so each member and message translation later
    /// runs against in-memory maps.
    /// </summary>
    private void BuildObjects(Core.Configuration configuration, UserConfiguration user, bool isExport)
    {
        _configuration = configuration;
        _importName = user.ImportName;
        _userConfiguration = user;
        _service = new GoogleHangoutsServiceWrapper(configuration, _configuration.GoogleExportAdminName, isExport, false, false, true);
        // When exporting, users and groups come from the export domain and its admin; otherwise
        // they come from the Gmail domain and its admin.
        var adminService = isExport
            ? GoogleAdminServiceFactory.GetAdminService(configuration, configuration.ExportDomain,
                configuration.GoogleExportAdminName, isExport)
            : GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain, _configuration.GMailAdminName, isExport);

        _importUsers = adminService.LoadActiveCachedUsersProfiles();
        adminService.LoadCachedGroups(_userConfiguration.ImportName, CancellationToken.None, out _, out _allGroups);

        // The builder receives the user and group maps so it can turn Chat members into internal
        // members.
        _internalObjectBuilder = new GoogleSpacesInternalObjectBuilder(configuration, _importName, _importUsers, _allGroups);
        _spacePage = new(_configuration, _userConfiguration.ExportName, "SpaceMessages", false)
        {
            CacheSize = 0
        };
    }

    /// <summary>
    /// Checks that the export name, as an address in the export or import domain by _isExport, can
    /// list its spaces. A new wrapper is built for this and not cached.
    /// </summary>
    public List<Space> TestConnection()
    {
        var domainName = _isExport ? _configuration.ExportDomain : _configuration.ImportDomain;
        var sourceAdmin = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfiguration.ExportName, domainName, false);

        var service = new GoogleHangoutsServiceWrapper(_configuration, sourceAdmin, _isExport, false, false, false);

        var spaces =
            service.GetSpaces();

        return spaces;
    }

    public List<Space> TestConnectionAdmin()
    {
        // Limits the admin search to the customer's named spaces, so success shows admin-level
        // access to Chat.
        const string query = "customer = \"customers/my_customer\" AND spaceType = \"SPACE\"";
        var spaces = _service.Search(query, 1);

        return spaces;
    }

    public void ProcessSpace()
    {
        ProcessSpaceMigration();
    }

    /// <summary>
    /// The order matters: the space record is saved first, then members pick the reading identity,
    /// then messages fill _internalSpace, and only after all of that is the space saved and the
    /// importer notified.
    /// </summary>
    private void ProcessSpaceMigration()
    {
        Log.Debug("Processing Space Migration");
        _statistics.UpdateStatus("Processing Spaces", MigrationState.Preparing);
        try
        {

            // Get Space
            var spaceName = GoogleSpacesHelper.CheckSpaceIdFormatting(_userConfiguration.ExportName);
            var space = _service.GetSpace(spaceName, true);
            if (space == null)
            {
                Log.Error("Unable to find Space with Id {SpaceName}. Skipping Space.", spaceName);
                return;
            }
            // Create new export item
            var spaceRecordId = GoogleSpacesHelper.BuildRecordId(space.Name, _importName);
            // Saved before member lookup, so the space counts in statistics even when the export
            // stops at the next step.
            ItemResult.SaveOtherExportResult(_configuration, _statistics, spaceRecordId, _importName, $"Space: {space.DisplayName}");
            _internalSpace = _internalObjectBuilder.BuildInternalSpace(space, spaceRecordId);

            // An empty result ends the export here without saving the internal space or notifying
            // the monitor; the reason has already been logged.
            var sourceAdmin = GetMembersAndSetSourceAdmin(space.Name, spaceRecordId);
            if (string.IsNullOrEmpty(sourceAdmin))
            {
                return;
            }

            // Get Messages
            GetConversationMessages(space.Name, spaceRecordId, sourceAdmin);

            // Saved only after the parallel workers have finished, so it holds every message id.
            _internalSpace.Save();

            //notify the importer that we are ready for import
            _monitor?.CheckImport(spaceRecordId, 0L, _statistics, MessageType.Space);
            _monitor?.ProcessStoredIds(_statistics, MessageType.Space);
        }
        catch (Exception ex)
        {
            // Logged and rethrown, so the caller decides whether the whole run fails.
            Log.Error(ex, "Unexpected error when processing Spaces export. The message was: {ExMessage}", ex.Message);
            throw;
        }
    }

    public void ProcessDirectMessageSpaces()
    {
        DirectMessageSpaceMigration();
    }

    /// <summary>
    /// Builds an exclusive createTime window in invariant culture with the zone offset, giving for
    /// example a bound ending "T08:30:00+02:00". Messages exactly on either bound are left out.
    /// </summary>
    private string GetChatMessageFilter()
    {
        var filter =
            $"createTime > \"{_configuration.ChatMessagesFromDate.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture)}\" AND createTime < \"{_configuration.ChatMessagesToDate.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture)}\"";
        Log.Debug("Building filter for space messages: {filter}", filter);
        return filter;
    }

    /// <summary>
    /// Returns the address used to read the space, or null on any failure, and adds the human and
    /// group members to _internalSpace. It runs before the parallel phase, so the Members list
    /// needs no lock.
    /// </summary>
    private string GetMembersAndSetSourceAdmin(string spaceName, string spaceId)
    {
        ThrowIf.Argument.IsEmpty(spaceName);
        ThrowIf.Argument.IsEmpty(spaceId);
        Log.Debug("Processing members for space with id {spaceId}", spaceId);
        try
        {
            // apply the filter for members should be a human.
            var members = _service.GetSpaceMembers(spaceName, "member.type != \"BOT\"");

            if (members == null || !members.Any())
            {
                Log.Error("No members found for Space with Id {space.Name}. Cannot migrate space.", spaceName);
                return null;
            }

            string adminEmail;
            // In deprovisioning mode no member lookup is made and the export name is used as the
            // reading identity.
            if (_configuration.IsDeprovisioningMode)
            {
                adminEmail = _userConfiguration.ExportName;
            }
            else
            {
                // Only the first human member is used to read the space. Member names look like
                // "users/123", so index 1 is the id. A name without a slash throws here, and the
                // catch below turns that into a null result.
                var adminId = members.FirstOrDefault(m => string.Equals(m.Member?.Type, "HUMAN"))?.Member?.Name.Split("/", StringSplitOptions.None)[1];
                if (string.IsNullOrEmpty(adminId))
                {
                    Log.Error("Unable to resolve user Id for members in Space with Id {spaceName}. Cannot migrate space.", spaceName);
                    return null;
                }

                // A linear search over import users by Id. With no match the default pair gives a
                // null key, which the next check catches.
                adminEmail = _importUsers.FirstOrDefault(user =>
                    string.Equals(user.Value.Id, adminId)).Key;
                if (string.IsNullOrEmpty(adminEmail))
                {
                    Log.Error("Unable to find user {userId} in source domain. Cannot migrate space", adminId);
                    return null;
                }
            }

            // Only add Google Workspace members.
            foreach (var member in members.Where(user => user.GroupMember != null || string.Equals(user.Member?.Type, "HUMAN")))
            {
                _internalSpace.Members.Add(_internalObjectBuilder.BuildInternalSpaceMember(member));
            }

            return adminEmail;
        }
        catch (Exception ex)
        {
            // Every failure, including the Split above, becomes null, so ProcessSpaceMigration
            // stops quietly after logging.
            Log.Error(ex, "Unexpected error getting members for Space with Id {space.Name}", spaceName);
            return null;
        }
    }

    /// <summary>
    /// Reads messages as the chosen member, filling _spacePage newest first within the date window.
    /// An empty result still lets ProcessSpaceMigration save the space and notify the monitor.
    /// </summary>
    private void GetConversationMessages(string spaceName, string spaceId, string sourceAdmin)
    {
        try
        {
            var service = new GoogleHangoutsServiceWrapper(_configuration, sourceAdmin, true, false, false, false);
            var filter = GetChatMessageFilter();
            service.GetSpaceMessages(spaceName, _spacePage, filter, 1000, "createTime DESC");

            if (_spacePage.Count == 0)
            {
                Log.Warn(
                    "No messages found for :{DirectMessageSpaceName}. Message filter applied {BuildChatDateMessageFilter}", spaceName, filter);
                return;
            }

            ProcessDirectMessages(spaceName, spaceId, service);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unexpected error getting message for Space with Id {space.Name}", spaceName);
            throw;
        }
    }

    /// <summary>
    /// Gets the stream for a message attachment if it is a file that needs to be uploaded.
    /// </summary>
    private Stream GetAttachmentSourceStream(InternalSpaceMessageAttachment attachment, string userId)
    {
        // For user u this gives the key "u-Export", matching the key GetCustomEmojiSourceStream
        // uses, so both share one wrapper.
        var directionKey = $"{userId}-{Direction.Export}";
        var service = _serviceCache.GetOrAdd(directionKey,
            _ => new GoogleHangoutsServiceWrapper(_configuration, userId, true, false, false, false));
        // Blocks the calling thread until the asynchronous download returns its stream.
        return TaskHelper.ExecuteSyncTask(() => service.DownloadAttachment(attachment.ResourceName));
    }

    /// <summary>
    /// Gets the stream for a message reaction if it is a custom emoji that needs to be uploaded.
    /// </summary>
    private Stream GetCustomEmojiSourceStream(InternalCustomEmoji internalCustomEmoji, string userId)
    {
        var directionKey = $"{userId}-{Direction.Export}";
        var service = _serviceCache.GetOrAdd(directionKey,
            _ => new GoogleHangoutsServiceWrapper(_configuration, userId, true, false, false, false));
        // The emoji lookup returns a temporary image URI, which is then read with the shared
        // HttpClient.
        var customEmoji =  service.GetCustomEmoji(internalCustomEmoji.Name);
        return TaskHelper.ExecuteSyncTask(() => HttpClientProvider.Client.GetStreamAsync(customEmoji.TemporaryImageUri));
    }

    /// <summary>
    /// Splits the stored page into top-level messages and replies, and gives each worker the whole
    /// reply map.
    /// </summary>
    private void ProcessDirectMessages(string spaceName, string spaceId, GoogleHangoutsServiceWrapper service)
    {
        ThrowIf.Argument.IsEmpty(spaceName);
        Log.Debug("Processing messages for space with id {spaceId}", spaceId);

        try
        {

            var messages = _spacePage.Values.ToList();
            // Newest first. A message without a create time sorts last, because a null nullable
            // DateTime orders below every value.
            var firstLevelMessages = messages
                .Where(message => message.ThreadReply != true)
                .OrderByDescending(message => message.CreateTimeDateTimeOffset?.UtcDateTime)
                .ToList();
            // Replies are grouped by thread name, and each group is ordered newest first in the
            // same way as the top-level list.
            var repliesByThread = messages
                .Where(message => message.ThreadReply == true)
                .GroupBy(message => message.Thread.Name)
                .ToDictionary(group => group.Key, group => group
                    .OrderByDescending(message => message.CreateTimeDateTimeOffset?.UtcDateTime)
                    .ToList());

            // Zero throws ArgumentOutOfRangeException and -1 removes the limit, per
            // ParallelOptions.
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = _configuration.GoogleExportThreadCount
            };
            // An exception in any worker ends the loop and arrives here as an AggregateException,
            // which is logged and rethrown.
            Parallel.ForEach(firstLevelMessages, options, message =>
            {
                ProcessMessageAndReplies(spaceName, service, repliesByThread, message);
            });

        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unexpected exception when processing space messages. The message was: {ExMessage}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Called from parallel workers: network calls run unlocked, and only the shared list and
    /// statistics writes take a lock.
    /// </summary>
    private void ProcessMessage(string spaceName, GoogleHangoutsServiceWrapper service, Message message, bool isThreadReply = false)
    {
        // Null here means the reaction fetch failed, and the message is still built with it.
        var reactions = GetMessageReactions(message, service);
        var internalMessage = _internalObjectBuilder.BuildInternalSpaceMessage(message, isThreadReply, reactions, spaceName, null);
        lock (_internalObjectLock)
        {
            _internalSpace.Messages.Add(internalMessage?.Id);
        }

        lock (_statisticsLock)
        {
            // The record id joins the message name with the import name, so each message counts
            // once per import.
            ItemResult.SaveChatMessageExportResult(_configuration, _statistics, GoogleSpacesHelper.BuildRecordId(message.Name, _importName), _importName, $"Chat Message {message.Name}");
        }

        //handle attachments
        if (!HasAttachments(message))
        {
            return;
        }

        // In deprovisioning mode only uploaded-content attachments are counted, as chat
        // attachments. Otherwise Drive files count as documents and every other source as other
        // items.
        foreach (var attachment in message.Attachment)
        {
            lock (_statisticsLock)
            {
                if (_configuration.IsDeprovisioningMode)
                {
                    if (attachment.Source == "UPLOADED_CONTENT")
                    {
                        ItemResult.SaveChatAttachmentExportResult(_configuration, _statistics, GoogleSpacesHelper.BuildRecordId(attachment.Name, _importName), _importName, $"Chat Message {message.Name}. Attachment {attachment.ContentName}");
                    }
                }
                else
                {
                    if (attachment.Source == "DRIVE_FILE")
                    {
                        ItemResult.SaveDocumentExportResult(_configuration, _statistics, GoogleSpacesHelper.BuildRecordId(attachment.Name, _importName), _importName, $"Chat Message {message.Name}. Attachment {attachment.ContentName}");
                    }
                    else
                    {
                        ItemResult.SaveOtherExportResult(_configuration, _statistics, GoogleSpacesHelper.BuildRecordId(attachment.Name, _importName), _importName, $"Chat Message {message.Name}. Attachment {attachment.ContentName}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Determines whether the exception indicates that Google Chat is turned off for the user.
    /// </summary>
    /// <param name="exception">The exception to inspect.</param>
    /// <returns>True if the exception indicates that Google Chat is turned off; otherwise, false.</returns>
    private static bool IsGoogleChatDisabledException(Exception exception)
    {
        // Get the message of the exception.
        var message = exception.Message ?? string.Empty;
        // Only one level of inner exception is inspected, and the match is ordinal and
        // case-sensitive.
        var innerMessage = exception.InnerException?.Message ?? string.Empty;

        // Check if the exception message contains the phrase.
        return message.Contains("Google Chat is turned off")
               || innerMessage.Contains("Google Chat is turned off");
    }

    private static bool HasAttachments(Message message)
    {
        // False for both a null list and an empty one.
        return message.Attachment is { Count: > 0 };
    }

    #region Private Internal functions

    /// <summary>
    /// Gets the reactions for a message.
    /// </summary>
    private List<Reaction> GetMessageReactions(Message message, IGoogleHangoutsServiceWrapper service)
    {
        // Copies the service's reactions into a new list. A null reply gives an empty list, and an
        // exception is logged and gives null, so a failed reaction fetch never stops the message.
        try
        {
            var internalReactions = new List<Reaction>();
            var reactions = service.GetMessageReactions(message.Name);

            if (reactions == null)
            {
                return internalReactions;
            }

            foreach (var reaction in reactions)
            {
                internalReactions.Add(reaction);
            }

            return internalReactions;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unexpected error getting reactions for messages Attachment with Id {message.Name}", message.Name);
            return null;
        }
    }
    #endregion
}
