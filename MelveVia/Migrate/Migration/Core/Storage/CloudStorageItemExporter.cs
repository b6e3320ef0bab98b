/*
 * Exports one item of a user's migration: an appointment, contact, document, chat attachment,
 * group, mail or chat message, note or task. Each item is put in an inherited field, and then the
 * base Save runs. Each instance is bound at construction to one item id and message type, which
 * the Save methods use for logging, result records and error records. Most Save methods first ask
 * the migration history manager whether the item was already migrated, and stop after recording
 * that if so; otherwise they fill the result details, run any content callback, call Save, then
 * save the result and bump success or failure counters. Exceptions become item errors and are
 * swallowed, except that the document and chat-attachment paths rethrow join timeouts and failures
 * wrapping FailMigrationException.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage;

public class CloudStorageItemExporter : ItemExporterBase, ICloudStorageItemExporter, IDisposable
{
    private static readonly Logger _logger = LogManager.GetLogger("CloudStorageItemExporter");

    /// <summary>
    /// The configuration goes straight to the base unchecked, while the user configuration, the
    /// statistics and a non-empty id are required. The user id used in history and result lookups
    /// is the user configuration's ImportName.
    /// </summary>
    public CloudStorageItemExporter(Configuration? configuration, UserConfiguration? userConfiguration,
        IUserStatistics? userStatistics, string? id, MessageType messageType) : base(configuration, userStatistics)
    {
        ThrowIf.Argument.IsNull(userConfiguration);
        ThrowIf.Argument.IsNull(userStatistics);
        ThrowIf.Argument.IsEmpty(id);

        _user = userConfiguration;
        _userId = userConfiguration.ImportName;
        _userStatistics = userStatistics;
        _messageId = id;
        _messageType = messageType;
    }

    /// <summary>
    /// The cloud storage object is not checked and reaches getContent as given. getContent must
    /// fill the appointment before it is put in _appointmentMessage for Save.
    /// </summary>
    public void SaveAppointment(InternalCloudStorageObject? cloudStorageObject, InternalAppointment? appointment, Action<InternalCloudStorageObject?, InternalAppointment?>? getContent, string sourceFromAddress)
    {
        ThrowIf.Argument.IsNull(appointment);
        ThrowIf.Argument.IsNull(getContent);

        ItemResultExport? itemResult = CheckHistoryAndGetItemResult(_messageType);

        if (itemResult == null)
        {
            return;
        }

        // Starts true so that an item ItemHasBeenProcessed reports as done skips content and Save
        // but still gets its result saved and counted as a success.
        bool success = true;

        try
        {
            if (!ItemHasBeenProcessed(_userId))
            {
                _logger.Debug("Adding Appointment: {id}", appointment.Id);

                itemResult.Details = "Adding Appointment: " + appointment.Title;

                // Ownership is decided before getContent runs, by comparing the appointment's
                // from-address with the source from-address.
                appointment.IsOwner = IsAppointmentOwner(appointment.FromAddress, sourceFromAddress);

                getContent(cloudStorageObject, appointment);

                _appointmentMessage = appointment;

                // Save's return decides the outcome: false leaves the result unsaved and bumps
                // neither the success nor the failure counter.
                success = Save(true);

                _logger.Debug("Added Appointment: {id}", appointment.Id);
            }

            if (success)
            {
                itemResult.Save(true);

                // Item exporters run in parallel by CloudStorageMailExporter share one statistics
                // object, so counters are changed under the lock shared through
                // CloudStorageExporter.
                lock (CloudStorageExporter._statisticsLock)
                {
                    _userStatistics.AppointmentExportSuccess++;
                }
            }
        }
        catch (Exception exception)
        {
            lock (CloudStorageExporter._statisticsLock)
            {
                _userStatistics.AppointmentExportFailure++;
            }
            // The error goes on the same result record and the exception is swallowed, so the
            // caller carries on with its next item.
            SaveItemError(itemResult, _messageId, _messageType, exception);
            _logger.Warn(exception, $"Error saving appointment: {_messageId}");
        }
    }

    public void SaveContact(InternalContact? contact)
    {
        ThrowIf.Argument.IsNull(contact);

        ItemResultExport? itemResult = CheckHistoryAndGetItemResult(_messageType);

        if (itemResult == null)
        {
            return;
        }

        bool success = true;

        try
        {
            if (!ItemHasBeenProcessed(_userId))
            {
                _logger.Debug("Adding Contact: {id}", contact.Id);

                itemResult.Details = $"Adding Contact: {contact.DisplayName}";

                // A contact with no address book is filed under the configuration's
                // CloudStorageShortName.
                if (string.IsNullOrEmpty(contact.AddressBook))
                {
                    contact.AddressBook = _configuration.CloudStorageShortName;
                }

                _contact = contact;

                success = Save(true);

                _logger.Debug("Added Contact: {id}", contact.Id);
            }

            if (success)
            {
                itemResult.Save(true);

                lock (CloudStorageExporter._statisticsLock)
                {
                    _userStatistics.ContactExportSuccess++;
                }
            }
        }
        catch (Exception exception)
        {
            lock (CloudStorageExporter._statisticsLock)
            {
                _userStatistics.ContactExportFailure++;
            }
            SaveItemError(itemResult, _messageId, _messageType, exception);
            _logger.Warn(exception, $"Error saving contact: {_messageId}");
        }
    }

    public void SaveDocument(InternalDocument? document, IImportMonitor? importMonitor)
    {
        ThrowIf.Argument.IsNull(document);

        _logger.Debug("Processing Document: {id}", _messageId);

        // The type given at construction picks the counters: DocumentFolder bumps the folder
        // counters, any other type the document counters.
        bool isFolder = _messageType == MessageType.DocumentFolder;

        // Documents skip the history and processed checks, so Save runs on every call.
        ItemResultExport itemResult = GetItemResultExport(_configuration, _messageId, _userId, _messageType);

        try
        {
            _logger.Debug("Adding Document: {id}", document.Id);
            itemResult.Details = $"Adding Document: {document.Title}";
            _document = document;

            if (Save(true))
            {
                itemResult.Save(true);

                lock (CloudStorageExporter._statisticsLock)
                {
                    if (isFolder)
                    {
                        _userStatistics.DocumentFolderExportSuccess++;
                    }
                    else
                    {
                        _userStatistics.DocumentExportSuccess++;
                    }
                }
            }

            // CheckImport runs whether or not Save returned true, with a size of 0.
            if (importMonitor != null)
            {
                importMonitor.CheckImport(document.Id, 0L, _userStatistics, _messageType);
            }

            _logger.Debug("Added Document: {id}", document.Id);
        }
        catch (Exception ex)
        {
            lock (CloudStorageExporter._statisticsLock)
            {
                if (isFolder)
                {
                    _userStatistics.DocumentFolderExportFailure++;
                }
                else
                {
                    _userStatistics.DocumentExportFailure++;
                }
            }
            SaveItemError(itemResult, _messageId, _messageType, ex);
            _logger.Warn(ex, $"Error saving document: {_messageId}");

            // After the failure is recorded, a join timeout or a FailMigrationException found as
            // the inner exception is rethrown to halt the caller. All other exceptions end here.
            if (ex is ThreadJoinTimeoutIsOverException)
            {
                throw;
            }
            if (ex?.InnerException is FailMigrationException)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Follows SaveDocument step for step, with a single pair of chat-attachment counters instead
    /// of the folder/document split.
    /// </summary>
    public void SaveChatAttachment(InternalDocument? document, IImportMonitor? importMonitor)
    {
        ThrowIf.Argument.IsNull(document);

        _logger.Debug("Processing Chat Attachment: {id}", _messageId);

        ItemResultExport itemResult =
            GetItemResultExport(_configuration, _messageId, _userId, _messageType);

        try
        {
            _logger.Debug("Adding Attachment: {id}", document.Id);
            itemResult.Details = $"Adding Attachment: {document.Title}";
            _document = document;

            if (Save(true))
            {
                itemResult.Save(true);

                lock (CloudStorageExporter._statisticsLock)
                {
                    _userStatistics.ChatAttachmentExportSuccess++;
                }
            }

            if (importMonitor != null)
            {
                importMonitor.CheckImport(document.Id, 0L, _userStatistics, _messageType);
            }

            _logger.Debug("Added Attachment: {id}", document.Id);
        }
        catch (Exception ex)
        {
            lock (CloudStorageExporter._statisticsLock)
            {
                _userStatistics.ChatAttachmentExportFailure++;
            }
            SaveItemError(itemResult, _messageId, _messageType, ex);
            _logger.Warn(ex, $"Error saving chat attachment: {_messageId}");

            if (ex is ThreadJoinTimeoutIsOverException)
            {
                throw;
            }
            if (ex?.InnerException is FailMigrationException)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Follows SaveContact's flow for a group, with no default filled in before Save.
    /// </summary>
    public void SaveGroup(InternalGroup? group)
    {
        ThrowIf.Argument.IsNull(group);

        ItemResultExport? itemResult = CheckHistoryAndGetItemResult(_messageType);

        if (itemResult == null)
        {
            return;
        }

        bool success = true;

        try
        {
            if (!ItemHasBeenProcessed(_userId))
            {
                _logger.Debug("Adding Group: {id}", group.Id);

                itemResult.Details = $"Adding Group: {group.Name}";

                _group = group;

                success = Save(true);

                _logger.Debug("Added Group: {id}", group.Id);
            }

            if (success)
            {
                itemResult.Save(true);

                _userStatistics.GroupExportSuccess++;
            }
        }
        catch (Exception exception)
        {
            _userStatistics.GroupExportFailure++;
            SaveItemError(itemResult, _messageId, _messageType, exception);
            _logger.Warn(exception, $"Error saving group: {_messageId}");
        }
    }

    /// <summary>
    /// Chat versus mail is taken from message.IsChat, not from the constructor's type. That choice
    /// drives the history check, the counters and the error type, while CheckImport and
    /// ProcessStoredIds get the constructor's type.
    /// </summary>
    public void SaveMail(bool isArchive, ICloudStorageService cloudStorageService, string objectName,
        IInternalMailMessage message, string domain, IImportMonitor? importMonitor,
        Action<bool, Configuration, ICloudStorageService, string, IInternalMailMessage> getContent)
    {
        ThrowIf.Argument.IsNull(cloudStorageService);
        ThrowIf.Argument.IsEmpty(objectName);
        ThrowIf.Argument.IsNull(message);
        ThrowIf.Argument.IsEmpty(domain);
        ThrowIf.Argument.IsNull(getContent);

        MessageType messageType = message.IsChat ? MessageType.ChatMessage : MessageType.Mail;

        // For example, "Sent: <EmailDate> Subject: <InternalSubject>" becomes the result details.
        string title = $"Sent: {message.EmailDate} Subject: {message.InternalSubject}";

        ItemResultExport? itemResult = CheckHistoryAndGetItemResult(messageType);

        if (itemResult == null)
        {
            return;
        }

        bool success = true;

        try
        {
            if (!ItemHasBeenProcessed(_userId))
            {
                itemResult.Details = title;

                // getContent (SetMessageContent in CloudStorageMailExporter) fills the message
                // before the required-field check, so the check sees downloaded content.
                getContent(isArchive, _configuration!, cloudStorageService, objectName, message);

                // If this check fails, Save is skipped but success stays true, so the result is
                // still saved and counted as a success.
                if (CheckRequiredFields(message, domain, false))
                {
                    _logger.Debug("Adding Message: {id}", _messageId);

                    PostProcessMessage(_userStatistics!, _user);

                    // In a deprovisioning restore, a message without a MessageId takes the item id
                    // instead.
                    if (_configuration!.IsDeprovisioningRestore && string.IsNullOrEmpty(message.MessageId))
                    {
                        _logger.Warn("No MessageID for message: {messageId}", _messageId);
                        message.MessageId = _messageId;
                    }

                    _emailMessage = message;

                    // The flag passed to Save is false in deprovisioning mode and true otherwise.
                    success = Save(!_configuration.IsDeprovisioningMode);

                    _logger.Debug("Added Message: {id}", _messageId);
                }
            }

            if (success)
            {
                itemResult.Save(true);

                lock (CloudStorageExporter._statisticsLock)
                {
                    if (message.IsChat)
                    {
                        _userStatistics.ChatMessageExportSuccess++;
                    }
                    else
                    {
                        _userStatistics.EmailExportSuccess++;
                    }
                }

                // CheckImport runs only after a successful result here, and it is given the
                // inherited OriginalSize.
                if (importMonitor != null)
                {
                    importMonitor.CheckImport(_messageId, OriginalSize, _userStatistics, _messageType);
                }
            }
        }
        catch (Exception ex)
        {
            // IsChat picks both the failure counter and the message type recorded with the error.
            if (message.IsChat)
            {
                lock (CloudStorageExporter._statisticsLock)
                {
                    _userStatistics.ChatMessageExportFailure++;
                }
                SaveItemError(itemResult, _messageId, MessageType.ChatMessage, ex);
            }
            else
            {
                lock (CloudStorageExporter._statisticsLock)
                {
                    _userStatistics.EmailExportFailure++;
                }
                SaveItemError(itemResult, _messageId, MessageType.Mail, ex);
            }

            _logger.Warn(ex, "Error saving message: {messageId}", _messageId);
        }

        // Runs after both success and failure, but not when the history check returned early.
        if (importMonitor != null)
        {
            importMonitor.ProcessStoredIds(_userStatistics, _messageType);
        }
    }

    /// <summary>
    /// Unlike the appointment path, the cloud storage object is required here, and getContent fills
    /// the note before the details are set.
    /// </summary>
    public void SaveNote(InternalCloudStorageObject? cloudStorageObject, InternalNote? note,
        Action<InternalCloudStorageObject?, InternalNote?>? getContent)
    {
        ThrowIf.Argument.IsNull(cloudStorageObject);
        ThrowIf.Argument.IsNull(note);
        ThrowIf.Argument.IsNull(getContent);

        ItemResultExport? itemResult = CheckHistoryAndGetItemResult(_messageType);

        if (itemResult == null)
        {
            return;
        }

        bool success = true;

        try
        {
            if (!ItemHasBeenProcessed(_userId))
            {
                _logger.Debug("Adding Note: {id}", _messageId);

                getContent(cloudStorageObject, note);

                itemResult.Details = $"Adding Note: {note.Subject}";

                _note = note;

                success = Save(true);

                _logger.Debug("Added Note: {id}", _messageId);
            }

            if (success)
            {
                itemResult.Save(true);

                _userStatistics.NoteExportSuccess++;
            }
        }
        catch (Exception exception)
        {
            _userStatistics.NoteExportFailure++;
            SaveItemError(itemResult, _messageId, _messageType, exception);
            _logger.Warn(exception, $"Error saving note: {note.Id}");
        }
    }

    /// <summary>
    /// Follows SaveAppointment's flow for a task, with the details set before getContent runs.
    /// </summary>
    public void SaveTask(InternalCloudStorageObject? cloudStorageObject, InternalTask? task,
        Action<InternalCloudStorageObject?, InternalTask?>? getContent)
    {
        ThrowIf.Argument.IsNull(cloudStorageObject);
        ThrowIf.Argument.IsNull(task);
        ThrowIf.Argument.IsNull(getContent);

        ItemResultExport? itemResult = CheckHistoryAndGetItemResult(_messageType);

        if (itemResult == null)
        {
            return;
        }

        bool success = true;

        try
        {
            if (!ItemHasBeenProcessed(_userId))
            {
                _logger.Debug("Adding Task: {id}", task.Id);

                itemResult.Details = $"Adding Task: {task.Title}";

                getContent(cloudStorageObject, task);

                _taskMessage = task;

                success = Save(true);

                _logger.Debug("Added Task: {id}", task.Id);
            }

            if (success)
            {
                itemResult.Save(true);

                _userStatistics.TaskExportSuccess++;
            }
        }
        catch (Exception exception)
        {
            _userStatistics.TaskExportFailure++;
            SaveItemError(itemResult, _messageId, _messageType, exception);
            _logger.Warn(exception, $"Error saving task: {_messageId}");
        }
    }

    /// <summary>
    /// Returns null after recording an "Already migrated" result when history already holds this
    /// user and item id. Callers treat null as a signal to skip the item. Otherwise it returns a
    /// fresh result record of the given type.
    /// </summary>
    private ItemResultExport? CheckHistoryAndGetItemResult(MessageType messageType)
    {
        _logger.Debug("Processing Item: {type} {id}", _messageType, _messageId);

        // The manager is resolved from the DI provider on each call.
        IMigrationHistoryWorkerManager migrationHistoryWorkerManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();

        if (migrationHistoryWorkerManager.HadHistoryResult(_configuration, _userId, _messageId))
        {
            _logger.Debug("Item has already been migrated: {type} {id}", messageType, _messageId);

            ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, _messageId, _userId, messageType,
                true, true, "Already migrated");
            return null;
        }

        return GetItemResultExport(_configuration, _messageId, _userId, messageType);
    }
}
