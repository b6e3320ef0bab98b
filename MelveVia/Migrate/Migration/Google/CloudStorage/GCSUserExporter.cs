/*
 * Exports one user's data out of a Google Cloud Storage bucket by running a separate exporter for
 * each enabled kind of data. Each private helper builds a GoogleCloudStorageService for one
 * StorageObjectType, hands it to the matching exporter, and calls Init before that exporter's
 * Process method. Every helper catches failures, logs them unless the controller is stopping, and
 * rethrows. A failure therefore leaves ProcessAccount, and the remaining kinds in that call are
 * not attempted. The document and chat attachment exporters also receive the shared monitor and an
 * optional destination folder processor, and GetStream reads file data through the document
 * exporter kept in a field.
 */
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using MelveVia.Migrate.Migration.Core.Storage.Export;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Google.CloudStorage;

public class GCSUserExporter : UserExporterBase
{
    /// <summary>
    /// Set only by _ExportDocuments. The callback built in GetStream reads it when invoked, so that
    /// callback depends on documents having been exported on this instance first.
    /// </summary>
    private CloudStorageDocumentExporter _documentExporter;

    #region "Constructor"

    /// <summary>
    /// _logger is assigned in a static constructor, so it is a static field, named once before any
    /// instance is used.
    /// </summary>
    static GCSUserExporter()
    {
        _logger = LogManager.GetLogger("GCSUserExporter");
    }

    public GCSUserExporter(Configuration configuration) : base(configuration)
    {
    }

    #endregion


    #region "Processing"

    /// <summary>
    /// Exports what the user's settings ask for from the storage bucket, in a fixed order: mail
    /// (only for the user types that hold mail here) and Google Chat, documents and chat
    /// attachments, calendars, contacts, tasks and notes, as the user's Process flags ask.
    /// </summary>
    protected override void ProcessAccount(IUserStatistics statistics)
    {
        _logger.Info("Processing cloud storage account {0}", _user.ExportName);
        // Mail and Google Chat both need the user flag and one of the user types accepted by
        // _IsGmailStorage; other user types skip both even when the flags are set.
        if (_user.ProcessMail && _IsGmailStorage())
        {
            _ExportMail(_user, statistics, StorageObjectType.Mail);
        }

        if (_user.ProcessGoogleChat && _IsGmailStorage())
        {
            _ExportMail(_user, statistics, StorageObjectType.GoogleChat);
        }

        if (_user.ProcessDocuments)
        {
            _ExportDocuments(_user, statistics);
        }

        if (_user.ProcessChatAttachments)
        {
            _ExportChatAttachment(_user, statistics);
        }

        if (_user.ProcessCalendar)
        {
            _ExportCalendar(_user, statistics);
        }

        if (_user.ProcessContacts)
        {
            _ExportContact(_user, statistics);
        }

        if (_user.ProcessTasks)
        {
            _ExportTask(_user, statistics);
        }

        if (_user.ProcessNotes)
        {
            _ExportNote(_user, statistics);
        }

        _logger.Info("Processing cloud storage account {0} finished", _user.ExportName);
    }

    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
    {
        // Retrying failed items is handed to the base class's not-supported path, since this
        // source gives no per-item retry.
        ProcessFailedItemsNotSupported();
    }

    private void _ExportDocuments(UserConfiguration user, IUserStatistics statistics)
    {
        try
        {
            IDestinationFolderProcessor processor = null;
            // The processor is created only when a documents destination path is configured;
            // otherwise null goes to the exporter.
            if (!string.IsNullOrEmpty(user.DocumentsDestinationPath))
            {
                processor = GetDestinationFolderProcessorFactory().GetProcessor(_configuration, user, _monitor, statistics);
            }
            var service = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Document);
            // Stored in the field instead of a local so that GetStream can later pull file
            // contents through this same exporter.
            _documentExporter = new CloudStorageDocumentExporter(_configuration, user, statistics, service, _monitor, processor);
            _documentExporter.Init();
            _documentExporter.ProcessDocuments();
        }
        catch (System.Exception)
        {
            // The error is logged only if the run is not being stopped, but the exception is
            // rethrown in both cases and reaches the caller of ProcessAccount.
            if (!Controller.Stop)
            {
                _logger.Error("Unexpected exception when exporting documents, will be skipped.");
            }
            throw;
        }
    }

    private void _ExportMail(UserConfiguration user, IUserStatistics statistics, StorageObjectType type)
    {
        try
        {
            var service = new GoogleCloudStorageService(_configuration, true, user, type);
            var exporter = new CloudStorageMailExporter(_configuration, user, statistics, service, _monitor);
            exporter.Init();
            exporter.ProcessMailOrChat(type);
        }
        catch (System.Exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error("Unexpected exception when exporting mail account.");
            }
            throw;
        }
    }

    private void _ExportCalendar(UserConfiguration user, IUserStatistics statistics)
    {
        try
        {
            // Calendars are exported before appointments inside one try block, so if the calendar
            // step throws, the appointment step is never started.
            var serviceC = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Calendar);
            var exporterC = new CloudStorageCalendarExporter(_configuration, user, statistics, serviceC);
            exporterC.Init();
            exporterC.ProcessCalendars();

            var serviceA = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Appointment);
            var exporterA = new CloudStorageAppointmentExporter(_configuration, user, statistics, serviceA);
            exporterA.Init();
            exporterA.ProcessAppointments();
        }
        catch (System.Exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error("Unexpected exception when exporting calendar, will be skipped.");
            }
            throw;
        }
    }

    private void _ExportContact(UserConfiguration user, IUserStatistics statistics)
    {
        try
        {
            // Address books, groups, group members and contacts run in this fixed order in one try
            // block; an exception at any step skips every later step.
            var serviceAB = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.AddressBook);
            var exporterAB = new CloudStorageAddressBookExporter(_configuration, user, statistics, serviceAB);
            exporterAB.Init();
            exporterAB.ProcessAddressBooks();

            var serviceG = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Group);
            var exporterG = new CloudStorageGroupExporter(_configuration, user, statistics, serviceG);
            exporterG.Init();
            exporterG.ProcessGroups();

            var serviceGM = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.GroupMember);
            var exporterGM = new CloudStorageGroupMemberExporter(_configuration, user, statistics, serviceGM);
            exporterGM.Init();
            exporterGM.ProcessGroupMembers();

            var serviceC = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Contact);
            var exporterC = new CloudStorageContactExporter(_configuration, user, statistics, serviceC);
            exporterC.Init();
            exporterC.ProcessContacts();
        }
        catch (System.Exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error("Unexpected exception when exporting contacts, will be skipped.");
            }
            throw;
        }
    }

    private void _ExportTask(UserConfiguration user, IUserStatistics statistics)
    {
        try
        {
            var service = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Task);
            var exporter = new CloudStorageTaskExporter(_configuration, user, statistics, service);
            exporter.Init();
            exporter.ProcessTasks();
        }
        catch (System.Exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error("Unexpected exception when exporting tasks, will be skipped.");
            }
            throw;
        }
    }

    private void _ExportNote(UserConfiguration user, IUserStatistics statistics)
    {
        try
        {
            var service = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Note);
            var exporter = new CloudStorageNoteExporter(_configuration, user, statistics, service);
            exporter.Init();
            exporter.ProcessNotes();
        }
        catch (System.Exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error("Unexpected exception when exporting notes, will be skipped.");
            }
            throw;
        }
    }

    private void _ExportChatAttachment(UserConfiguration user, IUserStatistics statistics)
    {
        try
        {
            IDestinationFolderProcessor processor = null;
            if (!string.IsNullOrEmpty(user.DocumentsDestinationPath))
            {
                processor = GetDestinationFolderProcessorFactory().GetProcessor(_configuration, user, _monitor, statistics);
            }
            // Chat attachments are read with a service built for StorageObjectType.Document, the
            // same object type the document export uses.
            var service = new GoogleCloudStorageService(_configuration, true, user, StorageObjectType.Document);
            var exporter = new CloudStorageChatAttachmentExporter(_configuration, user, statistics, service, _monitor, processor);
            exporter.Init();
            // When a monitor exists, its SourceStreamGetter is replaced with one that reads
            // through this attachment exporter. This overwrites any getter set earlier on the same
            // monitor.
            if (_monitor != null)
            {
                _monitor.SourceStreamGetter = (options) =>
                {
                    // Each call to the getter asks the storage context for a new temp file name,
                    // so concurrent streams do not share a file; the options argument is not used.
                    var tempFilePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
                    return new FileSourceStream(tempFilePath, (item, start, end) =>
                        exporter.GetFileStream(item, start, end, tempFilePath));
                };
            }
            exporter.ProcessChatAttachments();
        }
        catch (System.Exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error("Unexpected exception when exporting chat attachments, will be skipped.");
            }
            throw;
        }
    }
    #endregion

    #region "IDisposableSourceStream"
    /// <summary>
    /// Builds a file-backed source stream for a document. Each call gets its own temp file path,
    /// and the options argument is ignored.
    /// </summary>
    public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
    {
        var tempFilePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
        // The lambda reads _documentExporter when it runs, not when GetStream is called, so it
        // uses whatever exporter the field holds at that moment.
        return new FileSourceStream(tempFilePath, (item, start, end) =>
            _documentExporter.GetFileStream(item, start, end, tempFilePath));
    }

    /// <summary>
    /// Does the same as GetStream, but reads through the exporter passed in instead of the document
    /// exporter field.
    /// </summary>
    public IDisposableSourceStream GetChatAttStream(CloudStorageExporter exporter, DisposableStreamGetterOptions options = null)
    {
        var tempFilePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
        return new FileSourceStream(tempFilePath, (item, start, end) =>
            exporter.GetFileStream(item, start, end, tempFilePath));
    }
    #endregion

    /// <summary>
    /// The base hook is overridden with an empty body, so no platform check runs before this
    /// export.
    /// </summary>
    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {
    }

    private bool _IsGmailStorage()
    {
        // Returns true for UserType.User, GmailAccount and GmailMailbox, and false for every other
        // user type.
        return _user.ObjectType == UserType.User || _user.ObjectType == UserType.GmailAccount || _user.ObjectType == UserType.GmailMailbox;
    }
}
