/*
 * Exports one user's data from Azure cloud storage, one data kind at a time. For each kind the
 * user has enabled, a new AzureCloudStorageService is bound to a StorageObjectType and given to a
 * matching exporter, and Init is called before that exporter's process method. The document
 * exporter is kept in a field so GetStream can later read file ranges through it. Every failure is
 * logged, unless the controller is stopping, and then rethrown, so a failure in one kind stops the
 * remaining kinds for that user.
 */
using MelveVia.Migrate.Migration.Azure.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DestinationFolderProcessor;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Localizeble_Strings;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;
using System;


namespace MelveVia.Migrate.Migration.Azure
{
    public class AzureStorageUserExporter : UserExporterBase
    {
        /// <summary>
        /// This is null until ProcessDocuments runs, and each call to ProcessDocuments replaces it.
        /// GetStream's read delegate depends on it.
        /// </summary>
        private CloudStorageDocumentExporter _cloudStorageDocumentExporter;

        /// <summary>
        /// Assigns the static _logger used by the error handlers below, before any instance is
        /// used.
        /// </summary>
        static AzureStorageUserExporter()
        {
            _logger = LogManager.GetLogger(StringResolver.Lookup(-1450711903));
        }

        /// <summary>
        /// Holds no state of its own; the configuration is passed to the base class.
        /// </summary>
        public AzureStorageUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Runs each data kind the user is set to process, in the order of the methods below.
        /// </summary>
        protected override void ProcessAccount(IUserStatistics statistics)
        {
            // The order is fixed, and an exception from any step propagates, skipping every kind
            // after it.
            if (_user.ProcessDocuments)
            {
                ProcessDocuments(_user, statistics);
            }
            if (_user.ProcessMail)
            {
                ProcessMailboxes(_user, statistics);
            }
            if (_user.ProcessCalendar)
            {
                ProcessCalendars(_user, statistics);
            }
            if (_user.ProcessContacts)
            {
                ProcessAddressBooks(_user, statistics);
            }
            if (_user.ProcessTasks)
            {
                ProcessTasks(_user, statistics);
            }
            if (_user.ProcessNotes)
            {
                ProcessNotes(_user, statistics);
            }
        }

        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            // This exporter leaves failed-item reprocessing to the base class's not-supported
            // handling.
            base.ProcessFailedItemsNotSupported();
        }

        private void ProcessDocuments(UserConfiguration user, IUserStatistics userStatistics)
        {
            try
            {
                // When DocumentsDestinationPath is null or empty, no processor is created and the
                // exporter receives null.
                IDestinationFolderProcessor destinationFolderProcessor = null;
                if (!string.IsNullOrEmpty(user.DocumentsDestinationPath))
                {
                    destinationFolderProcessor = GetDestinationFolderProcessorFactory()
                        .GetProcessor(_configuration, user, _monitor, userStatistics);
                }

                AzureCloudStorageService azureCloudStorageService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Drive);

                // Stored in the field rather than a local so that GetStream can reach this
                // exporter after processing.
                _cloudStorageDocumentExporter = new CloudStorageDocumentExporter(_configuration, user, userStatistics, azureCloudStorageService, _monitor, destinationFolderProcessor);
                // Init has to run before ProcessDocuments, the same order every exporter in this
                // class uses.
                _cloudStorageDocumentExporter.Init();
                _cloudStorageDocumentExporter.ProcessDocuments();
            }
            catch (Exception)
            {
                // While a stop is in progress, the error log is skipped, but the exception is
                // still rethrown with `throw;`, which keeps its original stack trace.
                if (!Controller.Stop)
                {
                    _logger.Error(Localization.AzureStorageUserExporter_ProcessDocuments_Error_processing_user_documents);
                }
                throw;
            }
        }
        private void ProcessMailboxes(UserConfiguration user, IUserStatistics userStatistics)
        {
            try
            {
                AzureCloudStorageService azureCloudStorageService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Mailbox);

                CloudStorageMailExporter cloudStorageMailExporter = new CloudStorageMailExporter(_configuration, user, userStatistics, azureCloudStorageService, _monitor);
                cloudStorageMailExporter.Init();
                // The same exporter type handles mail or chat, and the Mailbox type selects mail.
                cloudStorageMailExporter.ProcessMailOrChat(StorageObjectType.Mailbox);
            }
            catch (Exception)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(Localization.AzureStorageUserExporter_ProcessMailboxes_Error_processing_user_mailboxes);
                }
                throw;
            }
        }
        private void ProcessCalendars(UserConfiguration user, IUserStatistics userStatistics)
        {
            try
            {
                // Calendars are exported before appointments, and each uses its own service bound
                // to its own object type.
                AzureCloudStorageService calendarService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Calendar);
                CloudStorageCalendarExporter cloudStorageCalendarExporter = new CloudStorageCalendarExporter(_configuration, user, userStatistics, calendarService);
                cloudStorageCalendarExporter.Init();
                cloudStorageCalendarExporter.ProcessCalendars();

                AzureCloudStorageService appointmentService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Appointment);
                CloudStorageAppointmentExporter cloudStorageAppointmentExporter = new CloudStorageAppointmentExporter(_configuration, user, userStatistics, appointmentService);
                cloudStorageAppointmentExporter.Init();
                cloudStorageAppointmentExporter.ProcessAppointments();
            }
            catch (Exception)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(Localization.AzureStorageUserExporter_ProcessCalendars_Error_processing_user_calendars);
                }
                throw;
            }
        }
        private void ProcessAddressBooks(UserConfiguration user, IUserStatistics userStatistics)
        {
            try
            {
                // The four exports below run in sequence: address books, groups, group members,
                // then contacts. A throw in any of them skips the rest.
                AzureCloudStorageService addressBookService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.AddressBook);

                CloudStorageAddressBookExporter cloudStorageAddressBookExporter = new CloudStorageAddressBookExporter(_configuration, user, userStatistics, addressBookService);
                cloudStorageAddressBookExporter.Init();
                cloudStorageAddressBookExporter.ProcessAddressBooks();

                AzureCloudStorageService groupService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Group);

                CloudStorageGroupExporter cloudStorageGroupExporter = new CloudStorageGroupExporter(_configuration, user, userStatistics, groupService);
                cloudStorageGroupExporter.Init();
                cloudStorageGroupExporter.ProcessGroups();

                AzureCloudStorageService groupMemberService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.GroupMember);

                CloudStorageGroupMemberExporter cloudStorageGroupMemberExporter = new CloudStorageGroupMemberExporter(_configuration, user, userStatistics, groupMemberService);
                cloudStorageGroupMemberExporter.Init();
                cloudStorageGroupMemberExporter.ProcessGroupMembers();

                AzureCloudStorageService contactService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Contact);
                CloudStorageContactExporter cloudStorageContactExporter = new CloudStorageContactExporter(_configuration, user, userStatistics, contactService);
                cloudStorageContactExporter.Init();
                cloudStorageContactExporter.ProcessContacts();
            }
            catch (Exception)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(Localization.AzureStorageUserExporter_ProcessAddressBooks_Error_processing_user_address_books);
                }
                throw;
            }

        }
        private void ProcessTasks(UserConfiguration user, IUserStatistics userStatistics)
        {
            try
            {
                // Tasks need only one service and exporter.
                AzureCloudStorageService cloudStorageService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Task);
                CloudStorageTaskExporter cloudStorageTaskExporter = new CloudStorageTaskExporter(_configuration, user, userStatistics, cloudStorageService);
                cloudStorageTaskExporter.Init();
                cloudStorageTaskExporter.ProcessTasks();
            }
            catch (Exception)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(Localization.AzureStorageUserExporter_ProcessTasks_Error_processing_user_tasks);
                }
                throw;
            }
        }
        private void ProcessNotes(UserConfiguration user, IUserStatistics userStatistics)
        {
            try
            {
                // Notes follow the same single-exporter pattern as tasks.
                AzureCloudStorageService cloudStorageService = new AzureCloudStorageService(_configuration,true,user, StorageObjectType.Note);
                CloudStorageNoteExporter cloudStorageNoteExporter = new CloudStorageNoteExporter(_configuration, user, userStatistics, cloudStorageService);
                cloudStorageNoteExporter.Init();
                cloudStorageNoteExporter.ProcessNotes();
            }
            catch (Exception)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(Localization.AzureStorageUserExporter_ProcessNotes_Error_processing_user_notes);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns a disposable source stream for the object being processed
        /// based on the whole object content and the specified amount of bytes.
        /// </summary>
        /// <returns>A disposable source stream.</returns>
        public new IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            // A new temporary file path is made on each call and captured by the delegate, so
            // every read from the returned stream goes through that same path.
            string destinationFilePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            // `new` hides the base GetStream, so a call made through a base-typed reference runs
            // the base version instead of this one.
            return new FileSourceStream(destinationFilePath, delegate (InternalDocument document, long offset, long length)
            {
                // The delegate runs later, when the stream asks for a range given by offset and
                // length. It needs _cloudStorageDocumentExporter to have been set by
                // ProcessDocuments.
                return _cloudStorageDocumentExporter.GetFileStream(document, offset, length, destinationFilePath);
            });
        }

        /// <summary>
        /// Left empty, so no platform migration check is done for this exporter.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics) { }
    }
}
