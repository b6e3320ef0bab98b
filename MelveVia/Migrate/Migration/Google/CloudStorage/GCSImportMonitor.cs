/*
 * Imports one user's migrated data from Google Cloud Storage through a set of per-type importers,
 * each bound to its own GoogleCloudStorageService. PreProcess must run first: it processes the
 * user and then creates only the importers that the user's Process* flags ask for. Callers then
 * feed item ids to CheckImport, which collects them per message type and flushes full batches.
 * Document and mail batches run on a background thread, and space batches run inline.
 * ProcessStoredIds flushes whatever is left. Calendars, contacts, tasks and notes are imported on
 * demand, and the id lists, the running mail size and the importer fields are shared under
 * SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Storage;
using MelveVia.Migrate.Migration.Core.Storage.Import;
using MelveVia.Migrate.Migration.Google.Exceptions;
using MelveVia.Migrate.Migration.Google.HangoutsApi;

// ReSharper disable RedundantStringFormatCall

namespace MelveVia.Migrate.Migration.Google.CloudStorage
{
    /// <summary>
    /// Implements IImportMonitor on top of MonitorBase, and the explicit interface properties at
    /// the end of the class forward straight to the base members of the same name.
    /// </summary>
    public class GCSImportMonitor : MonitorBase, IImportMonitor
    {
        /// <summary>
        /// A single logger shared by all instances, registered under a fixed name rather than the
        /// type's full name.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("GCSImportMonitor");
        /// <summary>
        /// Every importer field stays null until PreProcess creates it, and each later method tests
        /// for null and quietly skips work for any type the user did not enable.
        /// </summary>
        private CloudStorageUserImporter _userImporter;
        private CloudStorageDocumentImporter _documentImporter;
        private CloudStorageMailImporter _mailImporter;
        private CloudStorageSpaceImporter _googleSpaceImporter;
        private CloudStorageCalendarImporter _calendarImporter;
        private CloudStorageAppointmentImporter _appointmentImporter;
        private CloudStorageAddressBookImporter _addressBookImporter;
        private CloudStorageGroupImporter _groupImporter;
        private CloudStorageGroupMemberImporter _groupMemberImporter;
        private CloudStorageContactImporter _contactsImporter;
        private CloudStorageTaskImporter _taskImporter;
        private CloudStorageNotesImporter _notesImporter;
        private bool _disposed;
        /// <summary>
        /// Keys compare with ordinal, case-insensitive rules, so two keys that differ only in
        /// letter case resolve to the same cached service.
        /// </summary>
        protected readonly Dictionary<string, IGoogleHangoutsServiceWrapper> CachedUserServices = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only the configuration is stored here, so no importer exists until PreProcess is called
        /// for a user.
        /// </summary>
        public GCSImportMonitor(Configuration configuration) => _configuration = configuration;

        public void Dispose()
        {
            // Standard dispose pattern: the finalizer is suppressed once the object has been
            // disposed explicitly.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls return at once; nothing else is released here.
            if (_disposed) return;
            _disposed = true;
        }

        #region Overridden methods
        /// <summary>
        /// Pre process the current user and confirm it is good to go
        /// </summary>
        /// <param name="userStatistics"></param>
        /// <param name="forceInitialise"></param>
        /// <param name="forceInitialiseDocumentImporter"></param>
        /// <exception cref="MigrationException"></exception>
        public void PreProcess(IUserStatistics userStatistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
        {
            // Importer creation holds the same SyncRoot lock as CheckImport and ProcessStoredIds,
            // so ids cannot be fed in while the importers are being replaced.
            lock (SyncRoot)
            {
                // The user service is built without a user or an object type, and the user is
                // initialised and processed before any per-type importer is created.
                var userService = new GoogleCloudStorageService(_configuration, false);
                _userImporter = new CloudStorageUserImporter(_configuration, User, userService);
                _userImporter.Init();
                _userImporter.ProcessUser();

                // Because && binds tighter than ||, this reads as ProcessDocuments || (ProcessMail
                // && Supplemental), so a mail-only user gets a document importer only in
                // supplemental document mode.
                if (User.ProcessDocuments || User.ProcessMail && _configuration.DocumentsMigrationType == DocumentMigrationType.Supplemental)
                {
                    var googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Document);
                    _documentImporter = new CloudStorageDocumentImporter(_configuration, User, userStatistics, googleService);
                }
                if (User.ProcessMail || User.ProcessGoogleChat)
                {
                    // Mail and Google Chat share one service that is opened for both object types,
                    // and a single mail importer serves both.
                    var googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Mail, StorageObjectType.GoogleChat);
                    _mailImporter = new CloudStorageMailImporter(_configuration, User, userStatistics, googleService);
                    // The mail importer is initialised here, and ProcessStoredIds initialises it
                    // again before its final flush, but the background batches started by
                    // ProcessIds do not call Init.
                    _mailImporter.Init();
                }
                if (User.ProcessCalendar)
                {
                    var googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Calendar);
                    _calendarImporter = new CloudStorageCalendarImporter(_configuration, User, userStatistics, googleService);

                    // The calendar flag creates two importers, one for calendars and one for their
                    // appointments, each with its own service.
                    googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Appointment);
                    _appointmentImporter = new CloudStorageAppointmentImporter(_configuration, User, userStatistics, googleService);
                }
                if (User.ProcessContacts)
                {
                    // The contacts flag creates four importers (address books, groups, group
                    // members and contacts), which ProcessContacts later uses together.
                    var googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.AddressBook);
                    _addressBookImporter = new CloudStorageAddressBookImporter(_configuration, User, userStatistics, googleService);

                    googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Group);
                    _groupImporter = new CloudStorageGroupImporter(_configuration, User, userStatistics, googleService);

                    googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.GroupMember);
                    _groupMemberImporter = new CloudStorageGroupMemberImporter(_configuration, User, userStatistics, googleService);

                    googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Contact);
                    _contactsImporter = new CloudStorageContactImporter(_configuration, User, userStatistics, googleService);
                }

                if (User.ProcessTasks)
                {
                    var googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Task);
                    _taskImporter = new CloudStorageTaskImporter(_configuration, User, userStatistics, googleService);
                }

                if (User.ProcessNotes)
                {
                    var googleService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Note);
                    _notesImporter = new CloudStorageNotesImporter(_configuration, User, userStatistics, googleService);
                }

                if (User.ProcessChannels)
                {
                    // Spaces are created from the ProcessChannels flag and are later fed ids under
                    // MessageType.Channel.
                    var cloudService = new GoogleCloudStorageService(_configuration, false, User, StorageObjectType.Space);
                    _googleSpaceImporter = new CloudStorageSpaceImporter(_configuration, User, userStatistics, cloudService);
                }
            }
        }

        /// <summary>
        /// This overload does nothing, so it creates no importers and leaves every importer field
        /// as it was.
        /// </summary>
        public void PreProcess(UserConfiguration userConfiguration)
        {
        }

        public void CheckImport(string? id, long messageSize, IUserStatistics statistics, MessageType messageType, Dictionary<string, object>? keyValues = null)
        {
            // The lock guards the per-type id lists and _mailBatchSize, which ProcessStoredIds
            // also reads and clears.
            lock (SyncRoot)
            {
                CheckException();

                // Each message type has its own persistent id list, which keeps growing across
                // calls until a flush clears it.
                var ids = GetExportedIds(messageType);

                switch (messageType)
                {
                    case MessageType.Document:
                        Logger.Trace("Checking document import, current batch: {DocumentCount}, stored size: {Size}", ids.Count, messageSize);

                        // The count is checked before the current id is added, so the 11th call
                        // sends the ten stored ids and the list then holds only the 11th.
                        if (ids.Count >= 10)
                        {
                            Logger.Trace("Sending: {DocumentCount} documents", ids.Count);
                            // A copy is passed because the background thread keeps using its list
                            // after ids.Clear() empties the shared one on the next line.
                            ProcessIds(statistics, new List<string>(ids), MessageType.Document);
                            ids.Clear();
                        }
                        break;

                    case MessageType.FolderImport:
                        // Folder ids are only logged and collected here, so they wait until
                        // ProcessStoredIds or an explicit ProcessDocument call.
                        Logger.Trace("Checking document folder import, current batch: {DocumentCount}, stored size: {Size}", ids.Count, messageSize);
                        break;

                    case MessageType.Mail:
                        Logger.Trace("Checking mail import, current batch: {MailBatchSize}, messageSize: {MessageSize}", _mailBatchSize, messageSize);

                        // An empty batch is never flushed, so a single message larger than
                        // MAXBATCHSIZE still becomes the first item of a batch.
                        if (ids.Count > 0){
                            // The batch is flushed if adding this message would exceed
                            // MAXBATCHSIZE, if the count limit is reached, or if a non-zero
                            // EmailMaxBatchCount is reached; a configured value of 0 adds no extra
                            // cap.
                            if (_mailBatchSize + messageSize > MAXBATCHSIZE || ids.Count >= MAXBATCHCOUNT || (_configuration.EmailMaxBatchCount != 0 && ids.Count >= _configuration.EmailMaxBatchCount))
                            {
                                Logger.Trace("Sending: {MailCount} items of size: {MailBatchSize}", ids.Count, _mailBatchSize);
                                ProcessIds(statistics, new List<string>(ids), messageType);
                                ids.Clear();
                                _mailBatchSize = 0;
                            }
                        }

                        // After a flush the size is reset to 0, so this addition makes the new
                        // batch's size equal to the current message, which becomes its first id at
                        // the end of the method.
                        _mailBatchSize += messageSize;
                        break;

                    case MessageType.Channel:
                        Logger.Trace("Checking google space, current batch: {SpaceCount}", ids.Count);

                        // Spaces are flushed inline on the calling thread rather than through
                        // ProcessIds, and the list is cleared only when a space importer exists.
                        if (ids.Count >= 10)
                        {
                            Logger.Trace("Sending: {SpaceCount} spaces", ids.Count);
                            if (_googleSpaceImporter != null)
                            {
                                _googleSpaceImporter.Init();
                                _googleSpaceImporter.ProcessDirectMessageSpaces(new List<string>(ids), MessageAttachmentSourceStreamGetter, CustomEmojiSourceStreamGetter);
                                ids.Clear();
                            }
                        }
                        break;
                }

                // The current id is always appended after any flush, so it belongs to the next
                // batch and never to the one just sent.
                ids.Add(id);
            }
        }

        /// <summary>
        /// Process documents that we are holding back for later processing
        /// </summary>
        /// <param name="statistics"></param>
        /// <param name="messageType"></param>
        /// <param name="keyValues"></param>
        public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object>? keyValues = null)
        {
            lock (SyncRoot)
            {
                CheckException();
                // JoinImportThread runs before the stored list is read, so a batch already handed
                // to the import thread is dealt with before the remainder goes out.
                JoinImportThread(statistics);
                var ids = GetExportedIds(messageType);

                switch (messageType)
                {
                    case MessageType.Mail:
                        if (_mailImporter != null)
                        {
                            Logger.Trace("Processing stored batch of messages");

                            _mailImporter.Init();
                            // Unlike ProcessIds, the last mail batch runs synchronously, so
                            // CheckException right after it can report errors from this batch
                            // before the list is cleared.
                            _mailImporter.ProcessMessages(new List<string>(ids), SetThreadException);

                            CheckException();

                            ids.Clear();
                            _mailBatchSize = 0;
                        }
                        break;

                    case MessageType.Document:
                        // Plain documents pass false and folder imports pass true, and that value
                        // only matters in an Export migration.
                        ProcessDocument(ids, false);
                        break;

                    case MessageType.FolderImport:
                        ProcessDocument(ids, true);
                        break;

                    case MessageType.Channel:
                        if (_googleSpaceImporter != null)
                        {
                            Logger.Trace("Processing spaces");

                            _googleSpaceImporter.Init();
                            _googleSpaceImporter.ProcessDirectMessageSpaces(new List<string>(ids), MessageAttachmentSourceStreamGetter, CustomEmojiSourceStreamGetter);
                            ids.Clear();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Process a list of stored ids from a specific migration type
        /// </summary>
        /// <param name="statistics"></param>
        /// <param name="ids"></param>
        /// <param name="messageType"></param>
        private void ProcessIds(IUserStatistics statistics, List<string> ids, MessageType messageType)
        {
            // Runs while the caller holds SyncRoot, and the previous import thread is joined
            // before _importThread is overwritten by a new one.
            JoinImportThread(statistics);
            CheckException();
            ThreadStart? method = null;

            if (messageType == MessageType.Mail)
            {
                if (_mailImporter != null)
                {
                    // The closure captures the caller's copy of the list, so later clearing of the
                    // shared id list does not affect this batch.
                    method = () =>
                    {
                        Logger.Trace("Processing batch of messages");
                        _mailImporter.ProcessMessages(ids, SetThreadException);
                    };
                }
            }
            else if (_documentImporter != null)
            {
                method = () =>
                {
                    Logger.Trace("Processing batch of documents");
                    _documentImporter.Init();
                    // The final flag is true only for FolderImport in an Export migration, and
                    // CheckImport only sends Document, so from there it is false.
                    _documentImporter.ProcessDocuments(new List<string>(ids), SetThreadException, SourceStreamGetter, messageType == MessageType.FolderImport && _configuration.MigrationType == MigrationType.Export);
                };
            }

            if (method != null)
            {
                // The thread is started and not joined here; the next ProcessIds or
                // ProcessStoredIds call joins it.
                _importThread = new Thread(method){Name = "Google Cloud Storage Import Thread"};
                _importThread.Start();
            }
        }

        /// <summary>
        /// Processes the user's stored calendars and their appointments.
        /// </summary>
        /// <param name="statistics">The statistics object for the current user being processed.</param>
        public void ProcessCalendar(IUserStatistics statistics)
        {
            // process any storage service requests for user
            var internalCalendars = new List<InternalCalendar>();

            if (_calendarImporter != null)
            {
                Logger.Trace("Processing calendars");
                _calendarImporter.Init();
                // The returned calendars drive the appointment loop below, so without a calendar
                // importer the list stays empty and no appointments are imported.
                internalCalendars = _calendarImporter.ProcessCalendar();
            }

            if (_appointmentImporter != null)
            {
                Logger.Trace("Processing appointments");
                _appointmentImporter.Init();
                // Each returned calendar is processed in order, and appointments are imported per
                // calendar.
                foreach (var cal in internalCalendars)
                {
                    _appointmentImporter.ProcessAppointments(cal);
                }
            }
        }

        /// <summary>
        /// Process user contacts into tenant
        /// </summary>
        /// <param name="statistics"></param>
        /// <param name="systemAddressBook">True if the addressbook folder should be created for a system user</param>
        public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
        {
            // process Address book & contacts
            Logger.Trace("Processing Contacts");

            // Without an address book importer this list stays empty, so the loop below does
            // nothing and group members receive an empty list.
            var addressBooks = new List<InternalAddressBook>();

            if (_addressBookImporter != null)
            {
                _addressBookImporter.Init();
                addressBooks = _addressBookImporter.GetAddressBooks();
            }

            // Every importer is initialised once, before the loop, rather than once per address
            // book.
            if (_contactsImporter != null) _contactsImporter.Init();

            // Groups & members
            if (_groupImporter != null) _groupImporter.Init();

            if (_groupMemberImporter != null) _groupMemberImporter.Init();

            var allWorkingGroups = new List<InternalGroup>();

            foreach (var addressBook in addressBooks)
            {
                // In deprovisioning mode address books and groups are skipped, but contacts are
                // still processed for each book.
                if (!_configuration.IsDeprovisioningMode && _addressBookImporter != null) _addressBookImporter.ProcessAddressBook(addressBook);

                _contactsImporter?.ProcessContacts(addressBook);

                if (!_configuration.IsDeprovisioningMode && _groupImporter != null)
                {
                    // Groups from every address book are collected so members can be resolved in
                    // one pass after all groups exist.
                    var groups = _groupImporter.ProcessGroups(addressBook);
                    allWorkingGroups.AddRange(groups);
                }
            }

            // Group members are processed last, once, against the combined group list.
            _groupMemberImporter?.ProcessGroupMembers(allWorkingGroups);
        }

        /// <summary>
        /// Processes the user's stored tasks.
        /// </summary>
        /// <param name="statistics">The statistics object for the current user being processed.</param>
        public void ProcessTasks(IUserStatistics statistics)
        {
            // The task importer exists only if PreProcess saw ProcessTasks, otherwise this call is
            // a no-op.
            if (_taskImporter != null)
            {
                Logger.Trace("Processing tasks");
                _taskImporter.Init();
                _taskImporter.ProcessTasks();
            }
        }

        public void ProcessNotes(IUserStatistics statistics)
        {
            // The notes importer exists only if PreProcess saw ProcessNotes, otherwise this call
            // is a no-op.
            if (_notesImporter != null)
            {
                Logger.Trace("Processing notes");
                _notesImporter.Init();
                _notesImporter.ProcessNotes();
            }
        }

        public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
        {
            // do nothing, groups are not supported
            Logger.Warn($"Groups are not supported for Google Cloud Storage");
        }

        public void ProcessSites(IUserStatistics statistics)
        {
            Logger.Warn($"Sites are not supported for Google Cloud Storage");
        }

        public void ProcessSharePointSite(IUserStatistics statistics)
        {
            Logger.Warn($"SharePoint sites are not supported for Google Cloud Storage");
        }

        public void ProcessUserItems(IUserStatistics statistics)
        {
            Logger.Warn($"User Items are not supported for Google Cloud Storage");
        }

        public void ProcessDocument(string id, IUserStatistics statistics, bool isFolder)
        {
            // A single id is wrapped in its own list, and its folder flag is passed through as the
            // force-immediate argument.
            ProcessDocument(new List<string> {id}, isFolder);
        }

        private void ProcessDocument(List<string> ids, bool forceImmediate)
        {
            if (_documentImporter != null)
            {
                // A count of 0 or 1 logs "document", and anything larger logs the batch wording.
                Logger.Debug("Processing {Documents}", ids.Count > 1 ? "stored batch of documents" : "document");
                _documentImporter.Init();
                // This path is synchronous: the importer gets a copy, CheckException follows, and
                // then the passed list is cleared.
                _documentImporter.ProcessDocuments(new List<string>(ids), SetThreadException, SourceStreamGetter, forceImmediate && _configuration.MigrationType == MigrationType.Export);
                CheckException();
                // Clearing the passed list empties the shared per-type list when it is called from
                // ProcessStoredIds.
                ids.Clear();
            }
        }

        public void PostProcess(IUserStatistics statistics)
        {
        }

        /// <summary>
        /// Is run once per migration after the export has completed
        /// </summary>
        /// <param name="statistics"></param>
        public void PostExportComplete(IUserStatistics statistics)
        {
        }
        #endregion

        public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
        {
            // Only Mail and GoogleChat are checked against the destination, and every other type
            // reports false.
            if (type == MessageType.Mail || type == MessageType.GoogleChat)
            {
                var storageType = type == MessageType.Mail ? StorageObjectType.Mail : StorageObjectType.GoogleChat;
                // With no mail importer, for example when mail and chat were both disabled, the
                // null-conditional falls back to false.
                return _mailImporter?.DoesMessageAlreadyExist(id, date, storageType, sourceId) ?? false;
            }
            return false;
        }

        /// <summary>
        /// Get a stable identifier for the user in the destination tenant
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public string? GetUserStableId(UserConfiguration user)
        {
            // No stable destination id is provided, and the method always returns null.
            return null;
        }

        /// <summary>
        /// Optional: Return a dictionary of running api stats, where the dictionary contains
        /// [apiEndpointName, count]
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, long>? GetApiStats()
        {
            // No API statistics are kept here, so callers always get null.
            return null;
        }

        public List<DestinationDocumentBySourceId> TryGetDestinationDocumentBySourceId(string sourceId)
        {
            Logger.Error("This method is not yet implemented and should not be used.");
            // Callers always receive an empty list, never null.
            return new List<DestinationDocumentBySourceId>();
        }

        UserConfiguration IImportMonitor.User
        {
            // The explicit interface members forward to the base fields, so values set through
            // IImportMonitor are the ones the importers receive.
            get { return User; }
            set { User = value; }
        }

        DisposableStreamGetter IImportMonitor.SourceStreamGetter
        {
            get { return SourceStreamGetter; }
            set { SourceStreamGetter = value; }
        }

        Func<InternalSpaceMessageAttachment, string, Stream?> IImportMonitor.MessageAttachmentSourceStreamGetter
        {
            // These getters reach CheckImport and ProcessStoredIds, which pass them on to the
            // space importer for attachments and custom emoji.
            get { return MessageAttachmentSourceStreamGetter; }
            set { MessageAttachmentSourceStreamGetter = value; }
        }

        Func<InternalCustomEmoji, string, Stream?> IImportMonitor.CustomEmojiSourceStreamGetter
        {
            get { return CustomEmojiSourceStreamGetter; }
            set { CustomEmojiSourceStreamGetter = value; }
        }

        Core.Interfaces.GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash
        {
            get { return GetRefreshedFileHash; }
            set { GetRefreshedFileHash = value; }
        }

        Core.Interfaces.ISharingLinkResolver IImportMonitor.SharingLinkResolver
        {
            get { return SharingLinkResolver; }
            set { SharingLinkResolver = value; }
        }
    }
}
