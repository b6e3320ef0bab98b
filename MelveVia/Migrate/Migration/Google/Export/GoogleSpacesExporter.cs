/*
 * Exports Google Chat spaces and direct-message conversations into internal space objects, saves
 * each one and records a result per item. A caller runs ProcessSpacesRehydration for named spaces
 * or ProcessDirectMessageSpaces for one-to-one conversations. Both list spaces through the chat
 * service wrapper and read each space's messages into the shared _spaceMessages field. The builder
 * then turns the space, its members and its messages into the _space field before it is saved.
 * BuildInternalChatMessages reads both fields, so it must run after they are set for the same
 * space. Result ids are a space or message name followed by the user's import name.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Google.Export.Spaces;
using MelveVia.Migrate.Migration.Google.HangoutApi;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Google.Export
{
    /// <summary>
    /// Holds per-run state: the current space and its messages are overwritten for every space
    /// processed, so one instance works on one space at a time.
    /// </summary>
    public class GoogleSpacesExporter : IGoogleSpacesExporter
    {
        #region Variables
        private Configuration _configuration;
        /// <summary>
        /// Set from the user's ImportName by Init and used as the suffix of every formatted id.
        /// </summary>
        private string _domain;
        private UserConfiguration _user;
        private GoogleHangoutsServiceWrapper _gchatService;
        private GoogleSpacesInternalObjectBuilder _builder;
        private readonly IUserStatistics _statistics;
        private readonly IImportMonitor _ImportMonitor;
        /// <summary>
        /// Keys are compared against user email addresses, and values are prefixed with "users/" to
        /// form member names; the builder receives the same map.
        /// </summary>
        private Dictionary<string, string> _userMap;
        /// <summary>
        /// The space currently being built; replaced for each space and saved once its members and
        /// messages are added.
        /// </summary>
        private InternalSpace _space;
        /// <summary>
        /// Messages of the space currently being processed, read before the space object is built
        /// and then filtered by BuildInternalChatMessages.
        /// </summary>
        private IEnumerable<Message> _spaceMessages;

        #endregion Variables

        /// <summary>
        /// Sets only the configuration, the user and a chat service acting as the given email;
        /// TestConnection needs nothing more.
        /// </summary>
        public GoogleSpacesExporter(Configuration configuration, UserConfiguration user, string email, bool isExport = true)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(user, nameof(user));
            ThrowIf.Argument.IsEmpty(email, nameof(email));
            _configuration = configuration;
            _user = user;
            _gchatService = new GoogleHangoutsServiceWrapper(configuration, email, isExport);
        }

        /// <summary>
        /// Init builds the service, user map and builder, and the monitor and statistics are
        /// required here so the processing methods can report progress.
        /// </summary>
        public GoogleSpacesExporter(Configuration configuration, UserConfiguration user, IImportMonitor monitor, IUserStatistics statistics, bool isExport = true)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(user, nameof(user));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(monitor, nameof(monitor));
            Init(configuration, user, isExport);
            _ImportMonitor = monitor;
            _statistics = statistics;
        }

        #region Logging
        /// <summary>
        /// Instance of the logger
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("Migration.Google.Export.GoogleSpacesExporter");

        #endregion Logging

        #region Private Methods

        /// <summary>
        /// Initialize the spaces exporter for Google apps
        /// </summary>
        /// <param name="configuration">The upload configuration.</param>
        /// <param name="user">The user.</param>
        private void Init(Configuration configuration, UserConfiguration user, bool isExport)
        {
            _configuration = configuration;
            _domain = user.ImportName;
            _user = user;
            // The service acts as the user's export address, built from ExportName and the export
            // domain.
            var exportAs = AsUserEmailHelper.ImportExportAsEmailAddress(user.ExportName, _configuration.ExportDomain);
            _gchatService = new GoogleHangoutsServiceWrapper(configuration, exportAs, isExport);
            // When exporting, the user directory of the export domain is read with the export
            // admin; otherwise the GMail domain and its admin are used.
            var adminService = isExport ? GoogleAdminServiceFactory.GetAdminService(configuration, configuration.ExportDomain, configuration.GoogleExportAdminName, true) : GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain, _configuration.GMailAdminName);
            // Loaded once per instance; both the direct-message member filter and the builder read
            // this map.
            _userMap = adminService.LoadActiveCachedUsersEmailAndId();
            _builder = new GoogleSpacesInternalObjectBuilder(configuration, _domain, _userMap);
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <returns></returns>
        public List<Space> TestConnection()
        {
            // Returns the same space list the processing methods start from, without exporting
            // anything.
            return _gchatService.GetSpaces();
        }

        /// <summary>
        /// Process the spaces rehydration by exporting all the spaces metadata and their messages
        /// </summary>
        public void ProcessSpacesRehydration()
        {
            logger.Debug("Beginning the harvest of spaces");

            // Statistics are used here, so this method needs the constructor that takes a monitor
            // and statistics.
            _statistics.UpdateStatus("Audit spaces", MigrationState.Start);

            try
            {
                //get all the spaces and extract their messages
                var spaces = _gchatService.GetSpaces();
                // Declared outside the loop so the catch below can record which space failed; it
                // is set before the inner try, so it always names the current space.
                string spaceId = string.Empty;
                // Only spaces typed SPACE are exported here; DIRECT_MESSAGE spaces go through
                // ProcessDirectMessageSpaces.
                foreach (Space space in spaces.Where(s => string.Equals(s.SpaceType, "SPACE")))
                {
                    spaceId = GetFormattedSpaceId(space.Name);
                    if (spaceId.Equals(string.Empty))
                    {
                        logger.Error("Unable get messages for space without a valid name {0}", space.Name);
                        continue;
                    }
                    try
                    {
                        _spaceMessages = _gchatService.GetSpaceMessages(space.Name);
                        // A null message list skips the space without recording any result.
                        if (_spaceMessages == null)
                        {
                            logger.Trace("Space {0} does not contain any messages", spaceId);
                            continue;
                        }
                        BuildInternalExportSpace(space, spaceId);
                        // A success result is recorded only after the space has been built and
                        // saved; the monitor is then told about the id.
                        ItemResult.SaveChatMessageExportResult(_configuration, _statistics, spaceId, _domain);
                        _ImportMonitor?.CheckImport(spaceId, 0, _statistics, MessageType.Chat);
                    }
                    catch (Exception ex)
                    {
                        // A failure in one space is recorded with its exception, and the loop
                        // moves on to the next space.
                        ItemResult.SaveChatMessageExportResult(_configuration, _statistics, spaceId, _domain, string.Empty, ex, ItemResult.RESULT_FAILURE);
                    }
                }
                // Check for any remaining ids since last time we were called
                _ImportMonitor?.ProcessStoredIds(_statistics, MessageType.Chat);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed you process spaces with message {0}", e.Message);
                // Errors outside the per-space try, such as listing spaces or the final stored-id
                // pass, are logged and rethrown.
                throw;
            }
        }

        /// <summary>
        /// Process the direct messages rehydration by exporting all the direct messaging spaces metadata and their messages.
        /// </summary>
        public void ProcessDirectMessageSpaces()
        {
            logger.Debug("Beginning the harvest of direct message spaces from the tenant {0}", _domain);

            _statistics.UpdateStatus("Audit direct messages", MigrationState.Start);

            try
            {
                //get all the spaces and extract their messages
                var spaceId = string.Empty;
                List<Space> spaces = new List<Space>();
                // Same rule as GetChatSpaceName: a valid email is used as is; otherwise "@" and
                // the export domain are appended, so name n with domain d becomes n@d.
                var user = ((StringUtil.IsValidEmail(_user.ExportName)) ? _user.ExportName : _user.ExportName + "@" + _configuration.ExportDomain);

                List<Membership> memberships;
                try
                {
                    logger.Debug("About to load spaces for user {0}", user);
                    spaces = _gchatService.GetSpaces();
                }
                catch (Exception ex)
                {
                    logger.Debug(ex, "Error Loading spaces for user {0}", user);
                    // A failure to list spaces is logged here and then aborts the whole method
                    // through the outer catch.
                    throw;
                }
                List<Space> directMessageSpaces = spaces.Where(space => string.Equals(space.SpaceType, "DIRECT_MESSAGE")).ToList();
                var userCallName = _userMap.FirstOrDefault(map => string.Equals(map.Key, user, StringComparison.OrdinalIgnoreCase)).Value;

                // Each configured user's export address, derived by GetChatSpaceName.
                var migratedUserMemberNames = _configuration.UserConfigurations.Select(GetChatSpaceName).ToList();
                // grab the member name for all other users we've migrated
                // do not include our user in this list because its the user we are exporting conversations as
                var userIdMap = _userMap.Where(map => migratedUserMemberNames.Contains(map.Key)).ToDictionary(map => map.Key, map => "users/" + map.Value);
                userIdMap.Remove(user);

                foreach (Space space in directMessageSpaces)
                {
                    try
                    {
                        logger.Debug("Processing {$space} as a direct message", space.Name);
                        memberships = _gchatService.GetSpaceMembers(space.Name);

                        // A conversation is exported only when at least one member is another
                        // migrated user; all other conversations are skipped with a debug log.
                        if (memberships.Any(member => userIdMap.ContainsValue(member.Member.Name)))
                        {
                            // spaceId is set before the messages are read, so if reading fails the
                            // result below uses this space's id.
                            spaceId = GetFormattedSpaceId(space.Name);
                            _spaceMessages = _gchatService.GetSpaceMessages(space.Name);
                            _space = _builder.BuildInternalSpace(space, spaceId);
                            // Only HUMAN memberships become members of the internal space.
                            var authorizedMembers = memberships.Where(member => string.Equals(member.Member.Type, "HUMAN"));
                            foreach (var member in authorizedMembers)
                            {
                                _space.Members.Add(_builder.BuildInternalSpaceMember(member));
                            }
                            // false selects direct-message threading, where replies are messages
                            // that quote a top-level message.
                            BuildInternalChatMessages(space.Name, spaceId, false);
                            _space.Save(true);
                            // The conversation-level result is recorded after the save; individual
                            // messages record their own results inside BuildInternalChatMessages.
                            ItemResult.SaveOtherExportResult(_configuration, _statistics, spaceId, _domain, "Exported direct message: " + spaceId);
                            _ImportMonitor?.CheckImport(spaceId, 0, _statistics, MessageType.Chat);
                        }
                        else
                        {
                            logger.Debug("this direct message space {0} doesn't contain any direct messages between the migratable user and the exportAs user", space.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is recorded, and the loop continues with the next
                        // conversation.
                        ItemResult.SaveOtherExportResult(_configuration, _statistics, spaceId, _domain, "Exported direct message: " + spaceId, ex, ItemResult.RESULT_FAILURE);
                        logger.Error(ex, "failed when executing ProcessDirectMessageSpaces for space ${space} but will continue", space.Name);
                    }
                }
                // Check for any remaining ids since last time we were called
                _ImportMonitor?.ProcessStoredIds(_statistics, MessageType.Chat);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed you process spaces with message {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Convert the space metadata from Hangout to space format
        /// </summary>
        /// <param name="space">The chat space.</param>
        /// <param name="spaceId">The space identifier</param>
        private void BuildInternalExportSpace(Space space, string spaceId)
        {
            logger.Debug("Beginning BuildInternalExportSpace space export from Google with id {0}", spaceId);
            try
            {
                // Order matters: the space object must exist before members and messages are added
                // to it, and Save runs last so the stored space includes both.
                _space = _builder.BuildInternalSpace(space, spaceId);
                BuildInternalSpaceMembers(space.Name, spaceId);
                BuildInternalChatMessages(space.Name, spaceId, true);
                _space.Save(true);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "failed when executing GoogleSpacesExporter.BuildInternalExportSpace with message {0}", ex.Message);
                // Rethrown so ProcessSpacesRehydration records a failure result for this space.
                throw;
            }
        }

        /// <summary>
        /// The build internal space members
        /// </summary>
        /// <param name="spaceName">The space Name</param>
        /// <param name="spaceId">The space identifier</param>
        private void BuildInternalSpaceMembers(string spaceName, string spaceId)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            logger.Debug("Beginning BuildInternalSpaceMembers for space {0}", spaceId);
            try
            {
                // Only HUMAN memberships are kept, the same filter that is applied to direct
                // messages.
                var members = _gchatService.GetSpaceMembers(spaceName).Where(member => string.Equals(member.Member.Type, "HUMAN")).ToList();

                foreach (var member in members)
                {
                    _space.Members.Add(_builder.BuildInternalSpaceMember(member));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "failed when executing GoogleSpacesExporter.BuildInternalSpaceMembers with message {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Convert the metadata for exporting chat messages in order to facilate import into the target tenant
        /// </summary>
        /// <param name="spaceName">The identifier of the space</param>
        /// <param name="spaceId">the space id</param>
        private void BuildInternalChatMessages(string spaceName, string spaceId, bool isSpace)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            logger.Debug("Beginning BuildInternalChatMessages for space {0}", spaceId);
            try
            {
                IEnumerable<Message> topMessages;
                if (isSpace)
                {
                    // Sorted descending by UTC creation time; messages without a creation time
                    // sort after all dated ones.
                    topMessages = _spaceMessages.Where(wMsg => wMsg.ThreadReply == null).OrderByDescending(car => car.CreateTimeDateTimeOffset?.UtcDateTime);
                }
                else
                {
                    topMessages = _spaceMessages.Where(message => message.QuotedMessageMetadata == null).OrderByDescending(car => car.CreateTimeDateTimeOffset?.UtcDateTime);
                }

                foreach (var parentMessage in topMessages)
                {
                    // Each parent rescans the whole message list for its replies.
                    IEnumerable<Message> replies = isSpace ? _spaceMessages.Where(msg => (msg.Thread.Name == parentMessage.Thread.Name && msg.ThreadReply != null)).OrderByDescending(car => car.CreateTimeDateTimeOffset?.UtcDateTime)
                                                           : _spaceMessages.Where(quote => quote.QuotedMessageMetadata != null && quote.QuotedMessageMetadata.Name == parentMessage.Name).OrderByDescending(car => car.CreateTimeDateTimeOffset?.UtcDateTime);

                    try
                    {
                        _space.Messages.Add(_builder.BuildInternalSpaceMessage(parentMessage, false, isSpace));

                        if (!isSpace)
                        {
                            // The result id is built from the message name rather than the space
                            // name: message m with import name t gives "m - t".
                            ItemResult.SaveChatMessageExportResult(_configuration, _statistics, GetFormattedSpaceId(parentMessage.Name), _domain, "Exported direct message: " + parentMessage.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Debug(ex, "failed to build internal object for parent message having name {0} with error {1}", parentMessage.Name, ex.Message);
                        if (!isSpace)
                        {
                            ItemResult.SaveChatMessageExportResult(_configuration, _statistics, GetFormattedSpaceId(parentMessage.Name), _domain, "Exported direct message: " + parentMessage.Name, ex, ItemResult.RESULT_FAILURE);
                        }
                    }
                    // Replies are still added even when their parent failed to build.
                    foreach (var reply in replies)
                    {
                        try
                        {
                            _space.Messages.Add(_builder.BuildInternalSpaceMessage(reply, true, isSpace));

                            if (!isSpace)
                            {
                                // Reply results are recorded under the parent message's id, not
                                // the reply's.
                                ItemResult.SaveChatMessageExportResult(_configuration, _statistics, GetFormattedSpaceId(parentMessage.Name), _domain, "Exported direct message: " + parentMessage.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Debug(ex, "failed to build internal object for parent message having name {0} with error {1}", parentMessage.Name, ex.Message);
                            if (!isSpace)
                            {
                                ItemResult.SaveChatMessageExportResult(_configuration, _statistics, GetFormattedSpaceId(parentMessage.Name), _domain, "Exported direct message: " + parentMessage.Name, ex, ItemResult.RESULT_FAILURE);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "failed when executing GoogleSpacesExporter.BuildInternalChatMessages with message {0}", ex.Message);
                // Errors from filtering or ordering messages, which fall outside the per-message
                // tries, are logged and rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Appends the import name to a space or message name: spaces/abc with import name t gives
        /// "spaces/abc - t".
        /// </summary>
        private string GetFormattedSpaceId(string spaceName)
        {
            return spaceName + " - " + _domain;
        }

        /// <summary>
        /// Builds a user's export address: a valid email stays as is; otherwise "@" and the export
        /// domain are appended, so n with domain d gives n@d.
        /// </summary>
        private string GetChatSpaceName(UserConfiguration user)
        {
            return (StringUtil.IsValidEmail(user.ExportName)) ? user.ExportName : user.ExportName + "@" + _configuration.ExportDomain;
        }

        #endregion Private Methods
    }
}
