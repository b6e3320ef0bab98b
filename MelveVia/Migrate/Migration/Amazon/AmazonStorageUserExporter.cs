/*
 * Exports one user's data from Amazon cloud storage. For each enabled data kind, it builds a fresh
 * AmazonCloudStorageService typed for that kind, then builds the matching exporter, calls Init and
 * then the exporter's process method. Each step logs unless Controller.Stop is set, then rethrows,
 * so a failure stops the remaining kinds and reaches the caller. The document exporter is kept in
 * a field so GetStream can later read file contents through it. Reprocessing of failed items is
 * routed to the base not-supported handler.
 */
using System;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using MelveVia.Migrate.Migration.Core.Interfaces;
using ObbeNo.Localization;

namespace MelveVia.Migrate.Migration.Amazon {
    /// <summary>
    /// Implements UserExporterBase for exporting documents, mail, calendars, contacts, tasks and notes from Amazon cloud storage.
    /// </summary>
    public class AmazonStorageUserExporter : UserExporterBase {
        /// <summary>
        /// Assigns the static _logger once per type, before any instance is created.
        /// </summary>
        static AmazonStorageUserExporter() {
            _logger = NLog.LogManager.GetLogger(LocalizationSupport.S68);
        }

        public AmazonStorageUserExporter(Configuration configuration) : base(configuration) {
        }

        /// <summary>
        /// Runs each data kind the user is set to process; a document user (IsDocument) exports
        /// its documents.
        /// </summary>
        protected override void ProcessAccount(IUserStatistics statistics) {
            // Documents run when the flag is set or when the user's object type is a document
            // kind, even if the flag is off. The order is documents, mail, chat, calendar,
            // contacts, tasks, notes.
            if (_user.ProcessDocuments || IsDocument()) {
                ProcessDocuments(_user, statistics);
            }
            if (_user.ProcessMail) {
                ProcessMailOrChat(_user, statistics, StorageObjectType.Mail);
            }
            if (_user.ProcessGoogleChat) {
                ProcessMailOrChat(_user, statistics, StorageObjectType.GoogleChat);
            }
            if (_user.ProcessCalendar) {
                ProcessCalendar(_user, statistics);
            }
            if (_user.ProcessContacts) {
                ProcessAddressBook(_user, statistics);
            }
            if (_user.ProcessTasks) {
                ProcessTask(_user, statistics);
            }
            if (_user.ProcessNotes) {
                ProcessNote(_user, statistics);
            }
        }

        /// <summary>
        /// This exporter does not retry failed items; the base handler deals with the request.
        /// </summary>
        protected override void ProcessAccountFailedItems(IUserStatistics statistics) {
            base.ProcessFailedItemsNotSupported();
        }

        /// <summary>
        /// Set only by ProcessDocuments. GetStream reads through it, so it must be called after
        /// ProcessDocuments has assigned it.
        /// </summary>
        private CloudStorageDocumentExporter _documentExporter;

        private void ProcessDocuments(UserConfiguration user, IUserStatistics statistics) {
            try {
                IDestinationFolderProcessor copyFolderProcessor = null;
                // A destination processor is built only for a non-empty path; otherwise the
                // document exporter receives null.
                if (!string.IsNullOrEmpty(user.DocumentsDestinationPath)) {
                    copyFolderProcessor = GetDestinationFolderProcessorFactory().GetProcessor(_configuration, user, _monitor, statistics);
                }

                var amazonCloudService = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Document);
                _documentExporter = new CloudStorageDocumentExporter(_configuration, user, statistics,
                    amazonCloudService,
                    _monitor, copyFolderProcessor);

                // Init must complete before ProcessDocuments is called.
                _documentExporter.Init();

                _documentExporter.ProcessDocuments();
            } catch (Exception) {
                // Logging is skipped while Controller.Stop is set. The bare throw rethrows in
                // either case and keeps the original stack trace.
                if (!Controller.Stop) {
                    _logger.Error(LocalizationSupport.S0);
                }

                throw;
            }
        }

        private void ProcessMailOrChat(UserConfiguration user, IUserStatistics statistics,
            StorageObjectType storageObjectType) {
            try {
                var amazonCloudService =
                    new AmazonCloudStorageService(_configuration, true, user, storageObjectType);
                var mailExporter = new CloudStorageMailExporter(_configuration, user, statistics,
                    amazonCloudService, _monitor);

                mailExporter.Init();

                // Mail and Google Chat share one exporter; the same StorageObjectType selects both
                // the service and the processing path.
                mailExporter.ProcessMailOrChat(storageObjectType);
            } catch (Exception) {
                if (!Controller.Stop) {
                    _logger.Error(LocalizationSupport.S11);
                }

                throw;
            }
        }

        private void ProcessCalendar(UserConfiguration user, IUserStatistics statistics) {
            try {
                var amazonCloudService = new AmazonCloudStorageService(_configuration, true, user,
                    StorageObjectType.Calendar);
                var calendarExporter = new CloudStorageCalendarExporter(_configuration, user, statistics,
                    amazonCloudService);

                calendarExporter.Init();

                calendarExporter.ProcessCalendars();

                // Appointments need their own service instance typed Appointment. They are
                // exported only after all calendars finish.
                var amazonCloudServiceAppointment = new AmazonCloudStorageService(_configuration, true, user,
                    StorageObjectType.Appointment);
                var appointmentExporter = new CloudStorageAppointmentExporter(_configuration, user, statistics,
                    amazonCloudServiceAppointment);

                appointmentExporter.Init();

                appointmentExporter.ProcessAppointments();
            } catch (Exception) {
                if (!Controller.Stop) {
                    _logger.Error(LocalizationSupport.S5);
                }

                throw;
            }
        }

        private void ProcessAddressBook(UserConfiguration user, IUserStatistics statistics) {
            try {
                var amazonCloudService =
                    new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.AddressBook);
                var addressBookExporter = new CloudStorageAddressBookExporter(_configuration, user, statistics,
                    amazonCloudService);

                addressBookExporter.Init();

                addressBookExporter.ProcessAddressBooks();

                // Address books run first, then groups, group members and contacts. Each uses a
                // separate service typed for its object kind.
                var amazonCloudServiceGroup = new AmazonCloudStorageService(_configuration, true, user,
                    StorageObjectType.Group);
                var groupExporter = new CloudStorageGroupExporter(_configuration, user, statistics,
                    amazonCloudServiceGroup);

                groupExporter.Init();

                groupExporter.ProcessGroups();

                var amazonCloudServiceMember = new AmazonCloudStorageService(_configuration, true, user,
                    StorageObjectType.GroupMember);
                var groupMemberExporter = new CloudStorageGroupMemberExporter(_configuration, user, statistics,
                    amazonCloudServiceMember);

                groupMemberExporter.Init();

                groupMemberExporter.ProcessGroupMembers();

                var amazonCloudServiceContact = new AmazonCloudStorageService(_configuration, true, user,
                    StorageObjectType.Contact);
                var contactExporter = new CloudStorageContactExporter(_configuration, user, statistics,
                    amazonCloudServiceContact);

                contactExporter.Init();

                contactExporter.ProcessContacts();
            } catch (Exception) {
                if (!Controller.Stop) {
                    _logger.Error(LocalizationSupport.S110);
                }

                throw;
            }
        }

        private void ProcessTask(UserConfiguration user, IUserStatistics statistics) {
            try {
                var amazonCloudService =
                    new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Task);
                var taskExporter = new CloudStorageTaskExporter(_configuration, user, statistics, amazonCloudService);

                taskExporter.Init();

                taskExporter.ProcessTasks();
            } catch (Exception) {
                if (!Controller.Stop) {
                    _logger.Error(LocalizationSupport.S122);
                }

                throw;
            }
        }

        private void ProcessNote(UserConfiguration user, IUserStatistics statistics) {
            try {
                var amazonCloudService =
                    new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Note);
                var noteExporter = new CloudStorageNoteExporter(_configuration, user, statistics, amazonCloudService);

                noteExporter.Init();

                noteExporter.ProcessNotes();
            } catch (Exception) {
                if (!Controller.Stop) {
                    _logger.Error(LocalizationSupport.S123);
                }

                throw;
            }
        }

        /// <summary>
        /// Each call creates a new temp file name. The returned stream's callback forwards
        /// document, offset and length to _documentExporter.GetFileStream along with that file name
        /// and 0.
        /// </summary>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null) {
            var fileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

            return new FileSourceStream(fileName,
                (document, offset, length) => _documentExporter.GetFileStream(document, offset, length, fileName,
                    0));
        }

        /// <summary>
        /// Left empty, so no platform check runs for this source before migration.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics) {
            // do nothing here
        }

        /// <summary>
        /// True for the Document, MyDocs and OtherDocs user types.
        /// </summary>
        private bool IsDocument() {
            return _user.ObjectType == UserType.Document || _user.ObjectType == UserType.MyDocs ||
                   _user.ObjectType == UserType.OtherDocs;
        }
    }
}
