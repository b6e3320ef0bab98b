/*
 * Imports one user's exported items into cloud storage on the destination side. PreProcess creates
 * the user, then builds one importer per enabled item kind, each over a storage service for its
 * own object type; an importer left null makes the matching Process call do nothing. CheckImport
 * queues exported ids per message type and starts a background batch when a drive count or a mail
 * size or count limit is reached. ProcessStoredIds waits for that thread and imports what is still
 * queued on the calling thread. Calendars, contacts, tasks and notes are imported by their own
 * Process methods, outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Azure
{
    public class AzureImportMonitor : MonitorBase, IImportMonitor
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(AzureImportMonitor));

        /// <summary>
        /// Each importer field is set only in PreProcess and only for item kinds the user has
        /// enabled; a null field means that kind is skipped by every method below.
        /// </summary>
        private CloudStorageDocumentImporter _cloudStorageDocumentImporter;
        private CloudStorageMailImporter _cloudStorageMailImporter;
        private CloudStorageCalendarImporter _cloudStorageCalendarImporter;
        private CloudStorageAppointmentImporter _cloudStorageAppointmentImporter;
        private CloudStorageAddressBookImporter _cloudStorageAddressBookImporter;
        private CloudStorageGroupImporter _cloudStorageGroupImporter;
        private CloudStorageGroupMemberImporter _cloudStorageGroupMemberImporter;
        private CloudStorageContactImporter _cloudStorageContactImporter;
        private CloudStorageTaskImporter _cloudStorageTaskImporter;
        private CloudStorageNotesImporter _cloudStorageNotesImporter;

        /// <summary>
        /// Only records that Dispose ran; no importer or thread is released by it.
        /// </summary>
        private bool _disposed;

        public AzureImportMonitor(Configuration configuration)
        {
            _configuration = configuration;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets the flag on the first call; later calls change nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Runs under SyncRoot, the same lock CheckImport and ProcessStoredIds take, so the
        /// importer fields are not reassigned while a batch is being queued or flushed.
        /// </summary>
        public void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
        {
            lock(SyncRoot)
            {
                // The user is created first, through a service bound to no object type, before any
                // per-kind importer exists.
                var userService = new AzureCloudStorageService(_configuration, false);
                var userImporter = new CloudStorageUserImporter(_configuration, User, userService);
                userImporter.Init();
                userImporter.ProcessUser();

                // A document importer is built not only for documents but also when mail is
                // processed with DocumentsMigrationType set to AttachmentsToDrive.
                if(User.ProcessDocuments || (User.ProcessMail && _configuration.DocumentsMigrationType ==
                                             DocumentMigrationType.AttachmentsToDrive))
                {
                    var service =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Documents);
                    _cloudStorageDocumentImporter =
                        new CloudStorageDocumentImporter(_configuration, User, statistics, service);
                }

                // Either mail or Google Chat creates the mail importer; unlike the others it is
                // initialised here, and Init is called on it again before each import.
                if(User.ProcessMail || User.ProcessGoogleChat)
                {
                    var service =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Mail);
                    _cloudStorageMailImporter =
                        new CloudStorageMailImporter(_configuration, User, statistics, service);
                    _cloudStorageMailImporter.Init();
                }

                // Calendar and appointment importers are created together, because appointments
                // are only imported for calendars the calendar importer returns.
                if(User.ProcessCalendar)
                {
                    var calSerivce =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Calendar);
                    _cloudStorageCalendarImporter =
                        new CloudStorageCalendarImporter(_configuration, User, statistics, calSerivce);

                    var aptSerivce =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Appointments);
                    _cloudStorageAppointmentImporter =
                        new CloudStorageAppointmentImporter(_configuration, User, statistics, aptSerivce);
                }

                // Contacts need four importers, each over its own object type; ProcessContacts
                // uses them in address book, contact, group and member order.
                if(User.ProcessContacts)
                {
                    var addressBookSerivce =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.AddressBook);
                    _cloudStorageAddressBookImporter =
                        new CloudStorageAddressBookImporter(_configuration, User, statistics, addressBookSerivce);

                    var contactGroupSerivce =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.ContactGroups);
                    _cloudStorageGroupImporter =
                        new CloudStorageGroupImporter(_configuration, User, statistics, contactGroupSerivce);

                    var contactGroupMemberSerivce = new AzureCloudStorageService(_configuration, false, User,
                        StorageObjectType.ContactGroupMembers);
                    _cloudStorageGroupMemberImporter =
                        new CloudStorageGroupMemberImporter(_configuration, User, statistics,
                            contactGroupMemberSerivce);

                    var importService =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Contacts);
                    _cloudStorageContactImporter =
                        new CloudStorageContactImporter(_configuration, User, statistics, importService);
                }

                if(User.ProcessTasks)
                {
                    var importService =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Tasks);
                    _cloudStorageTaskImporter =
                        new CloudStorageTaskImporter(_configuration, User, statistics, importService);
                }

                if(User.ProcessNotes)
                {
                    var importService =
                        new AzureCloudStorageService(_configuration, false, User, StorageObjectType.Notes);
                    _cloudStorageNotesImporter =
                        new CloudStorageNotesImporter(_configuration, User, statistics, importService);
                }
            }
        }

        public void PreProcess(UserConfiguration userConfiguration)
        {
        }

        /// <summary>
        /// Queues the id for its message type, after first deciding whether the ids already queued
        /// must go out as a batch, so the current id always joins the next batch rather than the
        /// one just sent.
        /// </summary>
        public void CheckImport(string id, long messageSize, IUserStatistics statistics, MessageType messageType,
            Dictionary<string, object> keyValues = null)
        {
            lock(SyncRoot)
            {
                CheckException();

                // This list is cleared and added to in place here, and ProcessStoredIds later
                // reads it again through GetExportedIds.
                var ids = GetExportedIds(messageType);

                switch(messageType)
                {
                case MessageType.Drive:
                    Log.Trace("Current drive file count is: {0}, size: {1} bytes", ids.Count, messageSize);
                    // Drive files are batched by count only: once 10 ids are queued, the next call
                    // sends those 10 to a background import and then queues its own id, leaving 1
                    // pending.
                    if(ids.Count >= 10)
                    {
                        Log.Trace($"Importing a batch of {ids.Count} drive files");
                        // A copy of the list is passed because the background thread may still be
                        // reading it after ids is cleared on the next line.
                        ProcessDocuments(statistics, new(ids), MessageType.Drive);
                        ids.Clear();
                    }

                    break;
                // Files are never sent from here; they stay queued until ProcessStoredIds imports
                // them.
                case MessageType.Files:
                    Log.Trace("Current file count is: {0}, size: {1} bytes", ids.Count, messageSize);
                    break;
                case MessageType.Email:
                    Log.Trace("Current batch size: {0}, Current mail size: {1}", _mailBatchSize, messageSize);
                    // Nothing is sent while the queue is empty, so a single message larger than
                    // MAXBATCHSIZE is still queued and goes out alone on the following call.
                    if(ids.Count > 0)
                    {
                        // Sends the queue when adding this message would pass MAXBATCHSIZE, when
                        // MAXBATCHCOUNT ids are queued, or when a non-zero EmailMaxBatchCount is
                        // reached; for example, with EmailMaxBatchCount 5, the sixth message sends
                        // the five before it.
                        if(_mailBatchSize + messageSize > MAXBATCHSIZE || ids.Count >= MAXBATCHCOUNT || (_configuration.EmailMaxBatchCount != 0 && ids.Count >= _configuration.EmailMaxBatchCount))
                        {
                            Log.Trace($"Importing a batch of {ids.Count} messages, total size {_mailBatchSize} bytes");
                            ProcessDocuments(statistics, new(ids), messageType);
                            ids.Clear();
                            // Reset before this message's size is added below, so the new batch's
                            // total starts with the current message.
                            _mailBatchSize = 0;
                        }
                    }

                    // After this line the total covers every queued message, including the current
                    // one.
                    _mailBatchSize += messageSize;
                    break;
                }

                ids.Add(id);
            }
        }


        /// <summary>
        /// Imports whatever CheckImport left queued for the type: any running batch thread is
        /// joined first, then the rest is imported on the calling thread. Drive and Files differ
        /// only in the flag passed to the private ProcessDocuments.
        /// </summary>
        public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType,
            Dictionary<string, object> keyValues = null)
        {
            lock(SyncRoot)
            {
                CheckException();

                // Joined before the remaining ids are read, so a batch started by CheckImport is
                // finished before the final batch is imported.
                JoinImportThread(statistics);

                var ids = GetExportedIds(messageType);
                switch(messageType)
                {
                case MessageType.Drive:
                    ProcessDocuments(ids, false);
                    break;
                case MessageType.Files:
                    ProcessDocuments(ids, true);
                    break;
                case MessageType.Email:
                    // The last mail batch runs on this thread; a copy is passed, then the queue
                    // and the running size are reset. Without a mail importer the queued ids stay
                    // in place.
                    if(_cloudStorageMailImporter != null)
                    {
                        Log.Trace("Processing attachments as documents");
                        _cloudStorageMailImporter.Init();
                        _cloudStorageMailImporter.ProcessMessages(new(ids), SetThreadException);
                        CheckException();
                        ids.Clear();
                        _mailBatchSize = 0;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Starts the background import of one batch: the previous batch thread is joined and any
        /// stored error checked before _importThread is replaced. The importer is picked by type,
        /// mail for Email and documents for every other type; if that importer is null, no thread
        /// starts and nothing is imported for the batch.
        /// </summary>
        private void ProcessDocuments(IUserStatistics statistics, List<string> ids, MessageType type)
        {
            JoinImportThread(statistics);
            CheckException();

            ThreadStart threadStart = null;
            switch (type)
            {
                case MessageType.Email:
                    if (_cloudStorageMailImporter != null)
                    {
                        threadStart = () =>
                        {
                            Log.Trace("Processing email");
                            _cloudStorageMailImporter.Init();
                            _cloudStorageMailImporter.ProcessMessages(ids, SetThreadException);
                        };
                    }

                    break;
                default:
                    if (_cloudStorageDocumentImporter != null)
                    {
                        threadStart = () =>
                        {
                            Log.Trace("Processing documents");
                            _cloudStorageDocumentImporter.Init();
                            // The copy flag is true only for Files under a Copy migration; Drive
                            // batches, the only other type sent here, always pass false.
                            _cloudStorageDocumentImporter.ProcessDocuments(new(ids), SetThreadException,
                                SourceStreamGetter, type == MessageType.Files && _configuration.MigrationType == Core.Enums.MigrationType.Copy);
                        };
                    }

                    break;
            }
            if (threadStart != null)
            {
                // Naming the thread after this class marks its entries in the logs.
                _importThread = new(threadStart) { Name = nameof(AzureImportMonitor) };
                _importThread.Start();
            }
        }


        /// <summary>
        /// Calendars are imported first, because appointments are imported once per returned
        /// calendar; without a calendar importer the list stays empty and no appointments are
        /// imported, even when an appointment importer exists.
        /// </summary>
        public void ProcessCalendar(IUserStatistics statistics)

        {
            var calendars = new List<InternalCalendar>();
            if(_cloudStorageCalendarImporter != null)
            {
                Log.Trace("Processing calendars");
                _cloudStorageCalendarImporter.Init();
                calendars = _cloudStorageCalendarImporter.ProcessCalendar();
            }

            if(_cloudStorageAppointmentImporter != null)
            {
                Log.Trace("Processing calendar appointments");
                _cloudStorageAppointmentImporter.Init();
                foreach(var calendar in calendars)
                {
                    _cloudStorageAppointmentImporter.ProcessAppointments(calendar);
                }
            }
        }

        /// <summary>
        /// Every importer is initialised before any address book is processed. For each address
        /// book, the book itself, its contacts and its groups are imported in that order; group
        /// members are imported last, in one call over the groups gathered from every book.
        /// </summary>
        public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
        {
            Log.Trace("Processing contacts");

            // Stays empty without an address book importer, in which case no contacts, groups or
            // members are imported either.
            var addressBooks = new List<InternalAddressBook>();

            if(_cloudStorageAddressBookImporter != null)
            {
                _cloudStorageAddressBookImporter.Init();
                addressBooks = _cloudStorageAddressBookImporter.GetAddressBooks();
            }

            if(_cloudStorageContactImporter != null)
            {
                _cloudStorageContactImporter.Init();
            }

            if(_cloudStorageGroupImporter != null)
            {
                _cloudStorageGroupImporter.Init();
            }

            if(_cloudStorageGroupMemberImporter != null)
            {
                _cloudStorageGroupMemberImporter.Init();
            }

            var allGroups = new List<InternalGroup>();
            foreach(var addressBook in addressBooks)
            {
                if(_cloudStorageAddressBookImporter != null)
                {
                    _cloudStorageAddressBookImporter.ProcessAddressBook(addressBook);
                }

                if(_cloudStorageContactImporter != null)
                {
                    _cloudStorageContactImporter.ProcessContacts(addressBook);
                }

                if(_cloudStorageGroupImporter != null)
                {
                    var groups = _cloudStorageGroupImporter.ProcessGroups(addressBook);
                    allGroups.AddRange(groups);
                }
            }

            if(_cloudStorageGroupMemberImporter != null)
            {
                _cloudStorageGroupMemberImporter.ProcessGroupMembers(allGroups);
            }
        }

        /// <summary>
        /// Does nothing unless tasks were enabled when PreProcess ran; the same holds for notes
        /// below.
        /// </summary>
        public void ProcessTasks(IUserStatistics statistics)
        {
            if(_cloudStorageTaskImporter != null)
            {
                Log.Trace("Processing tasks");
                _cloudStorageTaskImporter.Init();
                _cloudStorageTaskImporter.ProcessTasks();
            }
        }

        public void ProcessNotes(IUserStatistics statistics)
        {
            if(_cloudStorageNotesImporter != null)
            {
                Log.Trace("Processing notes");
                _cloudStorageNotesImporter.Init();
                _cloudStorageNotesImporter.ProcessNotes();
            }
        }

        /// <summary>
        /// Group, site, SharePoint and user-item imports only log a warning here; nothing is
        /// imported for them.
        /// </summary>
        public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
        {
            Log.Warn("ProcessGroup not implemented on Azure Import");
        }

        public void ProcessSites(IUserStatistics statistics)
        {
            Log.Warn("ProcessSites not implemented on Azure Import");
        }

        public void ProcessSharePointSite(IUserStatistics statistics)
        {
            Log.Warn("ProcessSharePointSite not implemented on Azure Import");
        }

        public void ProcessUserItems(IUserStatistics statistics)
        {
            Log.Warn("ProcessUserItems not implemented on Azure Import");
        }

        /// <summary>
        /// Imports a single id at once on the calling thread, without queuing or a background
        /// thread.
        /// </summary>
        public void ProcessDocument(string id, IUserStatistics statistics, bool isFolder)
        {
            ProcessDocuments(new(new[] { id }), isFolder);
        }

        /// <summary>
        /// Imports the ids on the calling thread, then empties the caller's list, which is how
        /// ProcessStoredIds clears the queued Drive and Files ids. Without a document importer the
        /// list is left unchanged.
        /// </summary>
        private void ProcessDocuments(List<string> ids, bool isFolder)
        {
            if(_cloudStorageDocumentImporter != null)
            {
                // The argument only picks singular or plural wording for the trace message.
                Log.Trace("Processing document {0}", ids.Count > 1 ? "Ids" : "Id");
                _cloudStorageDocumentImporter.Init();
                _cloudStorageDocumentImporter.ProcessDocuments(new(ids), SetThreadException, SourceStreamGetter,
                    isFolder && _configuration.MigrationType == Core.Enums.MigrationType.Copy);
                CheckException();
                ids.Clear();
            }
        }


        public void PostProcess(IUserStatistics statistics)
        {
        }

        public void PostExportComplete(IUserStatistics statistics)
        {
        }

        /// <summary>
        /// Only email can be found at the destination: other types always give false, and so does
        /// email when no mail importer was created.
        /// </summary>
        public bool
            HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
        {
            if(type == MessageType.Email)
            {
                return _cloudStorageMailImporter != null &&
                       _cloudStorageMailImporter.DoesMessageAlreadyExist(id, date, StorageObjectType.Mail, sourceId);
            }

            return false;
        }

        /// <summary>
        /// No stable user id is given for this destination, and GetApiStats below likewise returns
        /// null.
        /// </summary>
        public string GetUserStableId(UserConfiguration user)
        {
            return null;
        }

        public IDictionary<string, long> GetApiStats()
        {
            return null;
        }

        /// <summary>
        /// Logs an error and always returns an empty list.
        /// </summary>
        public List<DestinationDocumentBySourceId> TryGetDestinationDocumentBySourceId(string sourceId)
        {
            Log.Error("TryGetDestinationDocumentBySourceId is not implemented in AzureImportMonitor");
            return new();
        }
    }
}
