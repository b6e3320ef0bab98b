/*
 * Turns one GroupWise item, reached through the COM type library, into the migration's internal
 * mail, task or appointment object. The constructor sorts the item by class name and folder type,
 * and the caller then runs the matching public Process method; the result lands in the base class
 * field _emailMessage, _taskMessage or _appointmentMessage. Mail prefers a MIME copy, first one
 * generated on the server and then a Mime.822 attachment, and builds the message from GroupWise
 * fields only when neither gives a valid copy. Attached messages are exported by nested instances
 * of this class, and are then merged into the parent or saved as separate appointments. COM
 * collections and their items are released in finally blocks and the item's own wrappers in
 * Dispose. The Process methods retry themselves through recursive calls when an unexpected
 * exception occurs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

using NLog;

using MigrationPlatform = MelveVia.Migrate.Migration.Core.MigrationPlatformExport;
using TaskStatus = MelveVia.Migrate.Migration.Core.TaskStatus;
namespace MelveVia.Migrate.Migration.GroupWise
{
    using MelveVia.Migrate.Common;

    using Interop.GroupwareTypeLibrary;

    using MessageType = Core.MessageType;

    /// <summary>
    /// Holds one COM item, the typed views cast from it, and flags fixed at construction that steer
    /// folder naming, calendar naming and ownership. One instance handles one item. AddAttachments
    /// creates a second instance for each attached message and disposes it when that message is
    /// done.
    /// </summary>
    internal class GroupWiseItemExporter : ItemExporterBase, IDisposable
    {
        /// <summary>
        /// The item being exported, which every Process method reads. The typed fields below are
        /// casts of this same object, made only when the matching Process method runs.
        /// </summary>
        private Message2 _message;

        /// <summary>
        /// Returned by the static helpers in the test support region when a property read throws.
        /// </summary>
        public const string StrUnknown = "Unknown";
        /// <summary>
        /// Compared with the item's ViewName in the constructor. A match marks the appointment as
        /// posted.
        /// </summary>
        public const string StrPostedAppointment = "Posted Appointment";

        /// <summary>
        /// The COM references are released before the base class cleanup.
        /// </summary>
        public void Dispose()
        {
            // _appointment, _task and _note hold values only after their Process method has run.
            // ProcessTaskMail keeps its Mail7 cast in a local, so it is not released here.
            ComObjectReleaseUtil.Release(ref _message);
            ComObjectReleaseUtil.Release(ref _appointment);
            ComObjectReleaseUtil.Release(ref _task);
            ComObjectReleaseUtil.Release(ref _note);

            base.Dispose();
        }

        /// <summary>
        /// File name of the MIME copy of a message, matched ignoring case. It is read as the
        /// message source in GetMessageFromMimeAttachment and never added as an ordinary
        /// attachment.
        /// </summary>
        public const string StrMimeAttachment = "Mime.822";
        /// <summary>
        /// File name of the calendar part, matched ignoring case. AddItemAttachments leaves it out
        /// of task and appointment attachments.
        /// </summary>
        public const string StrCalendarAttachment = "TEXT.CALENDAR";
        /// <summary>
        /// Smallest byte size a Mime.822 copy must have before it is used. It is also handed to
        /// IsNonRetryableException in ProcessMailMessage.
        /// </summary>
        private const int MimeMessageTooSmall = 2;

        /// <summary>
        /// Typed views of _message, set by the appointment, task and note paths and released in
        /// Dispose.
        /// </summary>
        Appointment6 _appointment;
        Task5 _task;
        Note7 _note;

        /// <summary>
        /// Set from the constructor argument. An archive item is marked IsArchive and placed
        /// according to GroupWiseArchiveNaming, and the flag is handed on to nested exporters.
        /// </summary>
        private readonly bool _isArchive;
        /// <summary>
        /// _insideMailbox lets SetFolderType mark a message as inbox, and _insideCabinet clears
        /// both the inbox and sent marks. Both are passed unchanged to nested exporters for
        /// attached messages.
        /// </summary>
        private readonly bool _insideMailbox;
        private readonly bool _insideCabinet;
        /// <summary>
        /// These two are set only in the constructor. _isNote sends ProcessAppointmentMessage to
        /// the note path, and _isPosted makes the appointment count as owned by the user.
        /// </summary>
        private readonly bool _isNote;
        private readonly bool _isPosted;
        /// <summary>
        /// Type of the folder holding the item. It decides task classification, whether the main
        /// calendar is used, and which folder name mail receives.
        /// </summary>
        private readonly FolderTypeConstants _containingFolderType;

        /// <summary>
        /// One logger shared by all instances and by the static helpers.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("GroupWiseItemExporter");

        /// <summary>
        /// Stores the item and its folder context in the base fields and sets the message type. No
        /// export object is built here; that happens in the Process methods, which the caller picks
        /// from MessageType.
        /// </summary>
        public GroupWiseItemExporter(
            Configuration configuration,
            Message2 message,
            string messageId,
            string folderName,
            UserConfiguration userConfiguration,
            FolderTypeConstants containingFolderType,
            bool isArchive,
            bool insideMailbox,
            bool insideCabinet)
            : base(configuration, userConfiguration.ImportName)
        {
            this._message = message;
            this._user = userConfiguration;
            this._folderName = folderName;
            // _userId is the import name, the same value passed to the base constructor.
            this._userId = userConfiguration.ImportName;
            this._messageId = messageId;
            this._containingFolderType = containingFolderType;
            this._insideMailbox = insideMailbox;
            this._insideCabinet = insideCabinet;

            // The arguments, including Subject.PlainText, are read from COM even when debug
            // logging is off, because C# evaluates them before the call.
            _logger.Debug(
                "Creating exporter from Message with Id: {0}, Raw Id: {1}, Class: {2}, Box: {3}, Subject: {4}",
                _messageId,
                message.MessageID,
                message.ClassName,
                message.BoxType,
                message.Subject.PlainText);

            // The task-list folder type wins over the class name, so mail items in the task list
            // are classed as tasks.
            if (_containingFolderType == FolderTypeConstants.egwTaskList || _message.ClassName.StartsWith("GW.MESSAGE.TASK"))
            {
                // For example, a GW.MESSAGE.MAIL item found in a task-list folder becomes a Task
                // here. ProcessTaskMessage then takes its mail path, but only when the import
                // platform is GroupWise.
                _messageType = MessageType.Task;
            }
            else if (_message.ClassName.StartsWith("GW.MESSAGE.MAIL"))
            {
                _messageType = MessageType.Email;
            }
            else if (_message.ClassName.StartsWith("GW.MESSAGE.APPOINTMENT"))
            {
                _messageType = MessageType.Calendar;
                // A posted appointment is later treated as owned by the user.
                if (StrPostedAppointment.Equals(_message.ViewName))
                {
                    _isPosted = true;
                }
            }
            else if (_message.ClassName.StartsWith("GW.MESSAGE.NOTE"))
            {
                // Notes share the Calendar type with appointments. Only _isNote later routes them
                // to ProcessNoteMessage instead of the full appointment path.
                _messageType = MessageType.Calendar;
                _isNote = true;
            }
            else
            {
                // AddAttachments does nothing further with an attached item of this type beyond
                // releasing it.
                _messageType = MessageType.Other;
            }

            // _isNote and _isPosted are set only during the classification above, and stay false
            // for every other class.
            _isArchive = isArchive;
        }

        /// <summary>
        /// Public entry for task export, starting the retry count at zero. It returns true only
        /// when a task was built and its end date passed the range check, and the task is then in
        /// _taskMessage.
        /// </summary>
        public bool ProcessTaskMessage()
        {
            return ProcessTaskMessage(0);
        }

        /// <summary>
        /// Hidden and outgoing tasks are skipped before any retry. A failure is retried recursively
        /// until retryCount passes 4, which is 6 attempts, and is then rethrown.
        /// </summary>
        private bool ProcessTaskMessage(int retryCount)
        {
            // The hidden and outgoing checks sit outside the try, so a failure while reading these
            // flags is not retried and goes straight to the caller.
            if (_message.Hidden)
            {
                _logger.Debug("Task with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            if (_message.BoxType == MessageBoxTypeConstants.egwOutgoing)
            {
                _logger.Debug("Task with ID: {MessageId}, is in sent items, not processing", _messageId);
                return false;
            }

            try
            {
                _logger.Debug("Task has class: {MessageClassName}", _message.ClassName);
                // A fresh InternalTask is created on every attempt, so a retry starts from an
                // empty task and not from one half filled by the failed attempt.
                _taskMessage = new InternalTask(_configuration, _userId)
                                               {
                                                   Id = _messageId
                                               };

                // A mail item is exported as a task only when the import platform is GroupWise.
                // Any other class returns false.
                if (_message.ClassName.StartsWith("GW.MESSAGE.MAIL") &&
                    _configuration.MigrationPlatformImport == MigrationPlatformImport.GroupWise)
                {
                    // With any other import platform, a mail item classed as a task falls to the
                    // final else branch and returns false.
                    ProcessTaskMail();
                }
                else if (_message.ClassName.StartsWith("GW.MESSAGE.TASK"))
                {
                    ProcessTaskTask();
                }
                else
                {
                    return false;
                }

                // The date range is checked again here, because the helpers return early on an
                // out-of-range date but still leave a partly filled task.
                if (!TaskFilter.CheckTaskDateIsInRange(_configuration, _taskMessage.EndDate, _messageId))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Attempts run with retryCount 0 through 5. The sixth failure is logged and
                // rethrown by throw, which keeps the original stack.
                if (retryCount > 4)
                {
                    _logger.Warn(ex, "Unexpected exception processing task. Message is: {ExMessage}", ex.Message);
                    throw;
                }

                _logger.Warn(
                    ex,
                    "Unexpected exception processing task. Message is: {ExMessage}. Export will be retried.",
                    ex.Message);
                // Each retry is a nested call, so the hidden and outgoing checks run again before
                // the next attempt.
                return ProcessTaskMessage(retryCount + 1);
            }
        }

        /// <summary>
        /// Fills _taskMessage from a mail item shown on the checklist: due date, title, completion,
        /// body and attachments. A completed mail task gets Completed status; otherwise the status
        /// stays as InternalTask starts it, since this path never sets InProgress.
        /// </summary>
        private void ProcessTaskMail()
        {
            Mail7 g = (Mail7)_message;
            _logger.Debug(
                    "Processing Mail task with ID: {MailMessageID} and subject {MailSubjectPlainText}",
                    g.MessageID,
                    g.Subject.PlainText);

            // The sentinel no-due-date value leaves EndDate unset.
            if (!g.ChecklistDueDate.Equals(DateTimeUtility.GroupWiseNoDueDateTime))
            {
                // When the due date equals GroupWiseNoDueDateTime, EndDate keeps whatever value
                // InternalTask starts with, and that value is what both range checks then see.
                _taskMessage.EndDate = g.ChecklistDueDate;
            }

            if (!TaskFilter.CheckTaskDateIsInRange(_configuration, _taskMessage.EndDate, _messageId))
            {
                // Returning here leaves only Id and perhaps EndDate set. ProcessTaskMessage
                // repeats the range check and returns false for such a task.
                return;
            }

            _taskMessage.Title = g.Subject.PlainText;
            _taskMessage.Completed = g.ChecklistCompleted;
            if (_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.Completed;
            }
            _taskMessage.TextContent = g.BodyText.PlainText;
            if (_configuration.MigrationPlatform >= MigrationPlatform.GroupWise2014)
            {
                // This cast sits outside the inner try, so a failed cast reaches
                // ProcessTaskMessage's catch and the whole task is retried. Only failures while
                // reading the two completion fields are ignored.
                Mail8 m8 = (Mail8)g;

                // Completion details exist only on newer interfaces. A failure there is ignored
                // and the fields keep their defaults.
                try
                {
                    _taskMessage.CompletedDate = m8.ChecklistCompletedDate;
                    _taskMessage.PercentageComplete = m8.ChecklistPercentComplete;
                }
                catch (Exception) { }
            }

            // The Mail7 view is cast back to Message2 because AddItemAttachments reads the
            // Attachments collection through that interface.
            Message2 message = (Message2)g;
            AddItemAttachments(_taskMessage, message);
        }

        /// <summary>
        /// Fills _taskMessage from a native task. Unlike the mail path it also copies Private and
        /// the task category, and it sets InProgress for open tasks whose start has passed.
        /// </summary>
        private void ProcessTaskTask()
        {
            // Kept in a field and not a local so that Dispose releases it.
            _task = (Task5)_message;
            _logger.Debug(
                    "Processing task with ID: {TaskMessageID} and subject {TaskSubjectPlainText}",
                    _task.MessageID,
                    _task.Subject.PlainText);

            if (!_task.ChecklistDueDate.Equals(DateTimeUtility.GroupWiseNoDueDateTime))
            {
                _taskMessage.EndDate = _task.ChecklistDueDate;
            }

            if (!TaskFilter.CheckTaskDateIsInRange(_configuration, _taskMessage.EndDate, _messageId))
            {
                return;
            }

            _taskMessage.Title = _task.Subject.PlainText;
            _taskMessage.Completed = _task.Completed;
            _taskMessage.Private = _task.Private;
            if (_taskMessage.Completed)
            {
                _taskMessage.Status = TaskStatus.Completed;
            }
            else if (DateTime.Now >= _task.StartDate && !_taskMessage.Completed)
            {
                // Example: an open task whose StartDate was yesterday becomes InProgress, while
                // one starting tomorrow keeps the default status. DateTime.Now is local time and
                // is compared directly with the item's StartDate.
                _taskMessage.Status = TaskStatus.InProgress;
            }
            _taskMessage.TextContent = _task.BodyText.PlainText;
            // Only the single TaskCategory becomes a category, even when it is empty.
            _taskMessage.Categories = new List<ColoredCategory> { new ColoredCategory { Name = _task.TaskCategory } };
            if (_configuration.MigrationPlatform >= MigrationPlatform.GroupWise2014)
            {
                // As on the mail path, the cast is outside the try, so only failures while reading
                // the completion fields are swallowed.
                Task8 t8 = (Task8)_task;

                try
                {
                    _taskMessage.CompletedDate = t8.TaskCompletedDate;
                    _taskMessage.PercentageComplete = t8.TaskPercentComplete;
                }
                catch (Exception) { }
            }

            Message2 message = (Message2)_task;
            AddItemAttachments(_taskMessage, message);
        }

        /// <summary>
        /// Builds an all-day InternalAppointment from a note. Notes get no recipients, categories,
        /// busy state or attachments here. Retries work as for tasks: six attempts, then the
        /// exception is rethrown.
        /// </summary>
        private bool ProcessNoteMessage(int retryCount, CalendarType calendarType)
        {
            if (_message.Hidden)
            {
                _logger.Debug("Note with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            if (_message.BoxType == MessageBoxTypeConstants.egwOutgoing)
            {
                _logger.Debug("Note with ID: {MessageId}, is in sent items, not processing", _messageId);
                return false;
            }

            try
            {
                // The cast is inside the try, so an item that is not a Note7 goes through the
                // retry path like any other failure.
                _note = (Note7)_message;

                // The range check uses the note's start date. A rejected note returns false before
                // bWasRead is captured and before the Read flag is touched.
                if (!AllowAppointmentMigration(GetText((FormattedText2)_note.Subject), _note.StartDate))
                {
                    return false;
                }

                bool bWasRead = _note.Read;
                _logger.Debug(
                        "Processing appointment with ID: {NoteMessageID} and subject {NoteSubjectPlainText}",
                        _note.MessageID,
                        _note.Subject.PlainText);
                // A new appointment is built on each attempt and is stored in _appointmentMessage
                // only after every field is set, so a failed attempt leaves no partial appointment
                // there.
                var internalAppointment = new InternalAppointment(_configuration, _userId);

                // The main calendar is used when it is requested, or when the item sits in the
                // mailbox or a normal folder. Otherwise the folder name becomes the calendar name.
                if (calendarType == CalendarType.MainCalendar || _containingFolderType == FolderTypeConstants.egwMailbox || _containingFolderType == FolderTypeConstants.egwNormal)
                {
                    // Example: a note in a normal folder named Projects goes to the main calendar
                    // even when calendarType asks for a named one. Only items whose folder is
                    // neither the mailbox nor a normal folder take _folderName as the calendar
                    // name.
                    internalAppointment.CalendarName = InternalCalendar.MAIN_CALENDAR;
                }
                else
                {
                    internalAppointment.CalendarName = _folderName;
                }

                internalAppointment.Id = _messageId;
                internalAppointment.UserId = _userId;
                internalAppointment.CommonId = InternalAppointment.GetCommonId(this._configuration, _note.CommonMessageID);

                if (_note.Sender != null)
                {
                    _logger.Debug("Setting sender information");
                    internalAppointment.FromName = (_note.Sender).DisplayName;
                    internalAppointment.FromAddress = (_note.Sender).EmailAddress;
                }
                else
                {
                    _logger.Debug("Sender information not present, using self");

                    // With no sender, the organiser is the importing user, built from the import
                    // name and domain.
                    internalAppointment.FromName = string.Format(
                        "{0} {1}",
                        _user.ImportName,
                        _user.FamilyName ?? string.Empty);
                    internalAppointment.FromAddress = EmailAddressUtil.GetEmail(_user.ImportName, _configuration.ImportDomain);
                }

                _logger.Debug("Setting appointment fields");
                internalAppointment.Private = _note.Private;
                internalAppointment.Accepted = _note.Accepted;
                // A note has no duration, so it is exported as all-day, with the end date equal to
                // the start date.
                internalAppointment.AllDay = true;
                internalAppointment.TextContent = GetText((FormattedText2)_note.BodyText);
                internalAppointment.StartDate = _note.StartDate;
                internalAppointment.EndDate = _note.StartDate;
                internalAppointment.MessageId = _note.MessageID;
                internalAppointment.Title = GetText((FormattedText2)_note.Subject);

                // Restore the Read state to what it was initially
                if (!bWasRead)
                {
                    // The flag is written back only when it was false, so an item that was already
                    // read is never written to. An exception before this line skips the restore.
                    _note.Read = false;
                }

                _appointmentMessage = internalAppointment;
                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex, "Unexpected exception processing note with ID: {NoteMessageID}. Message is: {ExMessage}", _note.MessageID, ex.Message);
                    throw;
                }

                _logger.Warn(ex, "Unexpected exception processing note with ID: {NoteMessageID}. Message is: {ExMessage}. Export will be retried.", _note.MessageID, ex.Message);
                return ProcessNoteMessage(retryCount + 1, calendarType);
            }
        }

        /// <summary>
        /// Public entry for calendar items, with the result in _appointmentMessage when it returns
        /// true. Passing MainCalendar forces the main calendar for an item in any folder.
        /// </summary>
        public bool ProcessAppointmentMessage(CalendarType calendarType)
        {
            if (_isNote)
            {
                return ProcessNoteMessage(0, calendarType);
            }

            return ProcessAppointmentMessage(0, calendarType);
        }

        /// <summary>
        /// Builds an InternalAppointment from a full appointment: sender, ownership, all-day flag,
        /// times, reminder, location, recipients, categories, busy state and attachments. Retries
        /// work as for notes, with six attempts in all.
        /// </summary>
        private bool ProcessAppointmentMessage(int retryCount, CalendarType calendarType)
        {
            if (_message.Hidden)
            {
                _logger.Debug("Appointment with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            if (_message.BoxType == MessageBoxTypeConstants.egwOutgoing)
            {
                _logger.Debug("Appointment with ID: {MessageId}, is in sent items, not processing", _messageId);
                return false;
            }

            try
            {
                // Stored in a field so that SetAppointmentCategories and the appointment overload
                // of AddRecipients can read it, and so that Dispose releases it.
                _appointment = (Appointment6)_message;
                
                if (!AllowAppointmentMigration(GetText((FormattedText2)_appointment.Subject), _appointment.StartDate))
                {
                    return false;
                }

                bool bWasRead = _appointment.Read;
                _logger.Debug(
                        "Processing appointment with ID: {0} and subject {1}, and view name: {2}",
                        _appointment.MessageID,
                        _appointment.Subject.PlainText,
                        _appointment.ViewName);
                var internalAppointment = new InternalAppointment(_configuration, _userId);

                if (calendarType == CalendarType.MainCalendar || _containingFolderType == FolderTypeConstants.egwMailbox || _containingFolderType == FolderTypeConstants.egwNormal)
                {
                    internalAppointment.CalendarName = InternalCalendar.MAIN_CALENDAR;
                }
                else
                {
                    internalAppointment.CalendarName = _folderName;
                }

                internalAppointment.Id = _messageId;
                internalAppointment.UserId = _userId;
                if (_appointment.Sender != null)
                {
                    _logger.Debug("Setting sender information");
                    internalAppointment.FromName = (_appointment.Sender).DisplayName;
                    internalAppointment.FromAddress = (_appointment.Sender).EmailAddress;
                }
                else
                {
                    _logger.Debug("Sender information not present, using self");

                    // The result is ImportName and FamilyName joined by a space, the same form as
                    // the note path. With ImportName user1 and no family name it becomes "user1 ",
                    // ending in a space.
                    internalAppointment.FromName = string.Format(
                        "{0} {1}",
                        _user.GivenName == null ? _user.ImportName : _user.ImportName,
                        _user.FamilyName == null ? string.Empty : _user.FamilyName);
                    internalAppointment.FromAddress = EmailAddressUtil.GetEmail(_user.ImportName, _configuration.ImportDomain);
                }

                if (_isPosted)
                {
                    _logger.Debug("Permitting owner migration as appointment is posted");
                    internalAppointment.IsOwner = true;
                }
                else
                {
                    // IsOwner is set only when the sender and the parent owner are both present.
                    // Otherwise it keeps its default.
                    if (_appointment.Sender != null && _appointment.Parent != null && _appointment.Parent.Owner != null)
                    {
                        // The ownership decision compares the sender's address with the parent
                        // folder owner's address, using the rule in the base class.
                        internalAppointment.IsOwner = ItemExporterBase.IsAppointmentOwner(
                            _appointment.Sender.EmailAddress,
                            _appointment.Parent.Owner.EmailAddress);
                    }
                }

                _logger.Debug("Setting appointment fields");
                internalAppointment.Private = _appointment.Private;
                internalAppointment.Accepted = _appointment.Accepted;

                // AllDay needs Appointment7, available on 2012 and later. A failed cast is only
                // logged.
                if (_configuration.MigrationPlatform >= MigrationPlatform.GroupWise2012)
                {
                    try
                    {
                        // A failed cast or read loses only AllDay, and the rest of the appointment
                        // is still built. Below GroupWise2012 AllDay is never read and keeps its
                        // default.
                        Appointment7 appt7 = (Appointment7)_appointment;
                        internalAppointment.AllDay = appt7.AllDay;
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to set appointment all day flag. Do you have the correct GroupWise version set?. Message is: {AexMessage}", ex.Message);
                    }
                }

                internalAppointment.TextContent = GetText((FormattedText2)_appointment.BodyText);
                internalAppointment.Duration = _appointment.Duration;
                internalAppointment.EndDate = _appointment.EndDate;
                internalAppointment.CommonId = InternalAppointment.GetCommonId(this._configuration, _appointment.CommonMessageID);
                internalAppointment.MessageId = _appointment.MessageID;
                internalAppointment.Reminder = _appointment.AlarmSet;
                // ReminderTime is copied from AlarmReminderMinutes whether or not AlarmSet is
                // true, so a disabled alarm can still carry a minute value.
                internalAppointment.ReminderTime = _appointment.AlarmReminderMinutes;
                internalAppointment.StartDate = _appointment.StartDate;
                internalAppointment.Title = GetText((FormattedText2)_appointment.Subject);
                internalAppointment.Location = _appointment.Place;

                // The InternalAppointment overload is chosen here. It always reads
                // ExpandedRecipients and adds every address as To, and its return value is not
                // used.
                AddRecipients(internalAppointment);
                // A failure while reading categories is logged inside the call, and the
                // appointment keeps the categories it had before.
                SetAppointmentCategories(internalAppointment);

                // Example: an out-of-office block exports as OutOfOffice and shows busy, while a
                // tentative block exports as Tentative and shows free.
                switch (_appointment.BusyType)
                {
                    case TimeBlockConstants.egwBusy:
                        internalAppointment.FreeBusyType = FreeBusyType.Busy;
                        internalAppointment.ShowBusy = true;
                        break;
                    case TimeBlockConstants.egwFree:
                        internalAppointment.FreeBusyType = FreeBusyType.Free;
                        internalAppointment.ShowBusy = false;
                        break;
                    case TimeBlockConstants.egwOutOfOffice:
                        internalAppointment.FreeBusyType = FreeBusyType.OutOfOffice;
                        internalAppointment.ShowBusy = true;
                        break;
                    case TimeBlockConstants.egwTentative:
                        internalAppointment.FreeBusyType = FreeBusyType.Tentative;
                        internalAppointment.ShowBusy = false;
                        break;
                    // Unknown busy types count as busy, with no free/busy data.
                    default:
                        internalAppointment.ShowBusy = true;
                        internalAppointment.FreeBusyType = FreeBusyType.NoData;
                        break;
                }

                // Attachment failures are logged inside AddItemAttachments and do not start the
                // appointment retry.
                Message2 message = (Message2)_appointment;
                AddItemAttachments(internalAppointment, message);

                // Restore the Read state to what it was initially
                if (!bWasRead)
                {
                    _appointment.Read = false;
                }

                _appointmentMessage = internalAppointment;
                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    _logger.Warn(ex, "Unexpected exception processing appointment with ID: {AppointmentMessageID}. Message is: {ExMessage}", _appointment.MessageID, ex.Message);
                    throw;
                }

                _logger.Warn(ex, "Unexpected exception processing appointment with ID: {AppointmentMessageID}. Message is: {ExMessage}. Export will be retried.", _appointment.MessageID, ex.Message);
                return ProcessAppointmentMessage(retryCount + 1, calendarType);
            }
        }

        /// <summary>
        /// Applies the appointment date filter to startDate, passing the message id and title along
        /// and an empty string as the fourth argument. A false result makes the calling Process
        /// method return false.
        /// </summary>
        private bool AllowAppointmentMigration(string title, DateTime startDate)
        {
            return AppointmentFilter.CheckAppointmentDateIsInRange(
                   this._configuration,
                   _messageId,
                   title,
                   string.Empty,
                   startDate);
        }

        /// <summary>
        /// Copies file attachments onto a task or appointment. Unlike AddAttachments for mail,
        /// every failure is logged and swallowed: a bad attachment is skipped and the loop goes on,
        /// and a failure while reading the collection keeps the attachments added so far.
        /// </summary>
        private void AddItemAttachments(InternalRepeatingItem internalItem, Message2 message)
        {
            Attachments attachments = null;
            try
            {
                // The configuration decides from the item kind, appointment or task, whether
                // attachments are copied at all.
                if (!_configuration.MigrateAppointmentAttachments(internalItem is InternalAppointment))
                {
                    _logger.Debug("Ignore extract/adding attachments");
                    return;
                }

                // The collection is fetched only after the configuration check, so nothing is read
                // when these attachments are turned off. The finally still runs on that early
                // return.
                attachments = message.Attachments;

                if (attachments.Count > 0)
                {
                    _logger.Debug(
                        "Adding {AttachmentsCount} attachments to item from message: {MessageMessageID}",
                        attachments.Count,
                        message.MessageID);

                    // COM collections start at index 1, so the loop runs from 1 to Count.
                    for (int i = 1; i < attachments.Count + 1; i++)
                    {
                        Attachment2 attachment = null;
                        try
                        {
                            attachment = (Attachment2)attachments.Item(i);
                            if (attachment!=null)
                            { 
                                // Only file attachments go on. The size limit comes from
                                // GetMaxMessageSize, chosen by whether the user is a group or
                                // public folder, and an attachment exactly at the limit is kept.
                                if(attachment.ObjType== AttachmentTypeConstants.egwFile)
                                { 
                                    // File attachments over the size limit are skipped one by one.
                                    // The calendar and MIME parts are never copied.
                                    if(attachment.AttachmentSize > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                                    {
                                        _logger.Warn("Skipping attachment from item Id, attachment is too big: {0}, {1}, {2}, {3}",
                                        attachment.Parent.Parent.MessageID,
                                        attachment.ObjType,
                                        attachment.fileName,
                                        attachment.AttachmentSize);
                                        // A continue inside the try still runs the finally, so the
                                        // skipped attachment's wrapper is released too.
                                        continue;
                                    }
                                    _logger.Debug(
                                    "Checking attachment from message Id: {0}, {1}, {2}",
                                    attachment.Parent.Parent.MessageID,
                                    attachment.ObjType,
                                    attachment.fileName);

                                    // Example: a file named text.calendar is left out because the
                                    // comparison ignores case, while a file such as report.pdf is
                                    // read through a temp file and added as a non-inline
                                    // attachment.
                                    if (!StrCalendarAttachment.Equals(attachment.fileName, StringComparison.InvariantCultureIgnoreCase) && !StrMimeAttachment.Equals(attachment.fileName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        _logger.Debug(
                                            "Adding {AttachmentObjType} attachment to item, {AttachmentFileName}",
                                            attachment.ObjType,
                                            attachment.fileName);

                                        internalItem.Attachments.Add(new ItemAttachment
                                        {
                                            FileName = attachment.fileName,
                                            IsInline = false,
                                            Content = ReadAttachment(attachment)
                                        });
                                    }
                                    continue;
                                    
                                }                                
                            }
                            // Attachments that are not files fall through to here and are only
                            // logged.
                            _logger.Debug(
                            "Skipping attachment {AttachmentObjType}, {AttachmentFileName}",
                            attachment.ObjType,
                            attachment.fileName);
                        }
                        catch (Exception ex)
                        {
                            // The index is logged rather than the name, so the message still means
                            // something when the failure happened while fetching the attachment
                            // itself.
                            _logger.Warn("Unable to add attachment {I}. Message is: {ExMessage}", i, ex.Message);
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref attachment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to add attachments. Message is: {ExMessage}", ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
            }
        }

        /// <summary>
        /// Public entry for mail, with ignoreDateRange and attached both false. When it returns
        /// true the finished message is in _emailMessage.
        /// </summary>
        public bool ProcessMailMessage(IUserStatistics statistics)
        {
            return ProcessMailMessage(statistics, false, false, 0);
        }

        /// <summary>
        /// Builds _emailMessage for one mail item: metadata and folder placement, then content from
        /// a server MIME copy, a Mime.822 attachment or the GroupWise fields, then date, checklist
        /// data and required-field checks. attached only changes what is logged, and
        /// ignoreDateRange lets a message that fails CheckRequiredFields through.
        /// </summary>
        private bool ProcessMailMessage(IUserStatistics statistics, bool ignoreDateRange, bool attached, int retryCount)
        {
            // Unlike tasks and appointments, outgoing mail is not skipped; SetFolderType can mark
            // it as sent instead. This check is outside the try, so a failure reading Hidden is
            // not retried.
            if (_message.Hidden)
            {
                _logger.Debug("Message with ID: {MessageId}, is hidden, not processing", _messageId);
                return false;
            }

            try
            {
                _logger.Debug(
    "Processing email message with ID: {0}, Raw ID: {1}, Attached: {2}, Subject: {3}, Attachments State: {4}, Recipients State: {5}, BodyText State: {6}",
    _messageId,
    _message.MessageID,
    attached,
    _message.Subject.PlainText,
    _message.DownloadStatus.AttachmentsState,
    _message.DownloadStatus.RecipientsState,
    _message.DownloadStatus.BodyTextState);
                // A new message object is made on each attempt, so a retry carries no fields or
                // MIME content from a failed attempt.
                _emailMessage = MailMessageFactory.Create(_configuration, this._userId);

                _emailMessage.Id = _messageId;
                _emailMessage.UserId = _userId;
                // IsRead is captured before the other properties are read, and it drives the
                // unread restore at the end.
                _emailMessage.IsRead = _message.Read;
                _emailMessage.MessageId = _message.MessageID;

                if (_message.Deleted)
                {
                    // Example: a deleted item in a normal folder named Old is marked trash and
                    // keeps FolderName Old, while a deleted item in a cabinet folder or with an
                    // empty folder name only gets the trash mark.
                    _emailMessage.IsTrash = true;

                    // Deleted items are marked as trash but keep their folder name when it is
                    // known. Archive naming and categories are skipped for them.
                    if ((_containingFolderType == FolderTypeConstants.egwMailbox || _containingFolderType == FolderTypeConstants.egwNormal) && !string.IsNullOrEmpty(_folderName))
                    {
                        _emailMessage.FolderName = this._folderName;
                    }
                }
                else
                {
                    if (_isArchive)
                    {
                        _emailMessage.IsArchive = true;

                        // Export to the archive folder, folder type (Sent/Inbox/etc), or both with a label
                        if (_configuration.GroupWiseArchiveNaming == GroupWiseArchiveNaming.ArchiveDefaultDot)
                        {
                            // With this naming SetFolderType is not called, so the item is neither
                            // sent nor inbox and lives in the configured archive folder. A naming
                            // value other than the three tested sets only IsArchive.
                            _emailMessage.FolderName = _configuration.GroupWiseArchiveName;
                        }
                        else if (_configuration.GroupWiseArchiveNaming == GroupWiseArchiveNaming.ArchiveDefaultSlash)
                        {
                            SetFolderType(_emailMessage);
                        }
                        else if (_configuration.GroupWiseArchiveNaming == GroupWiseArchiveNaming.ArchiveMailbox)
                        {
                            SetFolderType(_emailMessage);
                            // The archive name becomes a label, while SetFolderType places the
                            // message by its box and folder.
                            _emailMessage.AddLabel(_configuration.GroupWiseArchiveName);
                        }
                    }
                    else
                    {
                        SetFolderType(_emailMessage);
                    }

                    if (_configuration.CategoryLabels)
                    {
                        // Categories become labels only when CategoryLabels is on and the item is
                        // not deleted.
                        SetCategories(_emailMessage);
                    }
                }

                // High priority is carried over as a flag.
                if (_message.Priority == MessagePriorityConstants.egwHigh)
                {
                    _emailMessage.IsFlagged = true;
                }

                MimeMessageStatus status = MimeMessageStatus.Unknown;

                // Server-side MIME generation is used only when it is turned on and the platform
                // is GroupWise2014 or later, since it casts to Mail8.
                if (_configuration.GroupWiseServerMimeGeneration && _configuration.MigrationPlatform >= MigrationPlatform.GroupWise2014)
                {
                    // A Valid result here skips the Mime.822 attachment path entirely, even when
                    // attachments are migrated.
                    status = GetMessageFromServerMime(status);
                }

                // Only when no server MIME file exists do we attempt to extract the attached MIME file manually
                if (status != MimeMessageStatus.Valid && _configuration.MigrateAttachments)
                {
                    // Worked case: with server generation off and MigrateAttachments off, status
                    // stays Unknown, and the message is built from fields with oversize false. An
                    // Invalid result from either source also leads to the field path.
                    status = GetMessageFromMimeAttachment(_emailMessage);
                }

                string body = null;
                string htmlBody = null;

                // If there is no valid MIME message, export the GroupWise message itself
                if (status != MimeMessageStatus.Valid)
                {
                    _logger.Debug(
                        "Message with ID: {0} and Subject: {1}. Could not obtain message from Mime attachment, creating from GroupWise message",
                        _messageId,
                        ((FormattedText2)_message.Subject).Unicode);

                    if (status == MimeMessageStatus.Oversize)
                    {
                        // Oversize can come only from GetMessageFromMimeAttachment. It asks the
                        // field builder to replace the body when ModifyMessages is on.
                        GetMessageFromGroupWiseMessage(_emailMessage, true);
                    }
                    else
                    {
                        GetMessageFromGroupWiseMessage(_emailMessage, false);
                    }

                    if (_configuration.MigrateAttachments)
                    {
                        // On the MIME paths AddAttachments is never called, so attachments then
                        // come only from the MIME content.
                        AddAttachments(_emailMessage);
                    }

                    body = _emailMessage.GetPlainTextBody();
                    htmlBody = _emailMessage.GetHtmlBody();
                    // The Turkish fix runs only on the field-built path. A message that came from
                    // MIME keeps its own charset.
                    ApplyTurkishFix(_emailMessage, body, htmlBody);
                }

                // The date is set from CreationDate on both paths, so it also overrides any date
                // taken from the MIME copy.
                _emailMessage.SetDate(_message.CreationDate.ToUniversalTime());
                // Checklist data is applied on both paths, after the content, so it is laid on top
                // of whatever the MIME content set.
                this.SetCheckListInfo(_emailMessage);

                // With ignoreDateRange set, a failed CheckRequiredFields does not reject the
                // message. Attached messages pass true here.
                if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false) && !ignoreDateRange)
                {
                    return false;
                }

                // Runs for every message not rejected by the check above; its work happens in the
                // base class.
                base.PostProcessMessage(statistics, _user, false);

                // Reading properties can mark the source item read. An item that was unread before
                // is set back to unread.
                if (!_emailMessage.IsRead)
                {
                    _message.Read = false;
                }

                return true;
            }
            catch (Exception ex) when (IsNonRetryableException(ex, retryCount, MimeMessageTooSmall))
            {
                // Something wrong with exception or MIME, definitely do not retry
                _logger.Warn(ex, "Unexpected exception processing message with ID: {MessageId}. Message is: {ExMessage}. Export will not be retried.", _messageId, ex.Message);
                // Rethrowing keeps the original stack. Which exceptions and attempt counts stop
                // the retries is decided by IsNonRetryableException from the exception, retryCount
                // and MimeMessageTooSmall.
                throw;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unexpected exception processing message with ID: {MessageId}. Message is: {ExMessage}. Export will be retried.", _messageId, ex.Message);
                // Any exception the filter lets pass is retried by a nested call with retryCount
                // one higher, and the hidden check runs again first.
                return ProcessMailMessage(statistics, ignoreDateRange, attached, retryCount + 1);
            }
        }

        /// <summary>
        /// Asks the server to write the item as MIME into a temp file and loads that into
        /// _emailMessage. It returns Valid or Invalid when a file was read, Invalid on any
        /// exception, and otherwise the status passed in.
        /// </summary>
        private MimeMessageStatus GetMessageFromServerMime(MimeMessageStatus status)
        {
            // The temp file is deleted in the finally whether or not GetMIME created it.
            string tempFileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            FormattedText2 subject = null;
            string subjectText = string.Empty;
            try
            {
                subject = (FormattedText2)_message.Subject;
                // subjectText is read first so that the log lines and the warning can show it. If
                // reading it fails, it stays empty and the catch logs that.
                subjectText = subject.Unicode;

                Mail8 mail8 = (Mail8)_message;
                _logger.Debug(
                    "Message with ID: {0} and Subject: {1}. Attempting to generate MIME message on the server",
                    _messageId,
                    subjectText);
                mail8.GetMIME(tempFileName);

                // If GetMIME creates no file, status stays at the value passed in, which is
                // Unknown from the caller, so the attachment fallback still runs.
                if (File.Exists(tempFileName))
                {
                    // A false result from SetFromMimeBytes is reported as Invalid, and the caller
                    // then moves on to the Mime.822 attachment or to the field path.
                    if (_emailMessage.SetFromMimeBytes(File.ReadAllBytes(tempFileName)))
                    {
                        status = MimeMessageStatus.Valid;
                    }
                    else
                    {
                        status = MimeMessageStatus.Invalid;
                    }
                }

                _logger.Debug(
                    "Message with ID: {0} and Subject: {1}. Server MIME generation status: {2}",
                    _messageId,
                    subjectText,
                    status);
            }
            catch (Exception ex)
            {
                // Any failure, including the Mail8 cast on older items, gives Invalid, and the
                // caller then tries the MIME attachment.
                _logger.Warn(
                    "Message with ID: {0} and Subject: {1}. Server MIME generation failed: {2}",
                    _messageId,
                    subjectText,
                    ex.Message);
                status = MimeMessageStatus.Invalid;
            }
            finally
            {
                // The subject wrapper is released on every path, including after an exception.
                ComObjectReleaseUtil.Release(ref subject);

                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }
            }

            return status;
        }

        /// <summary>
        /// Sets charset iso-8859-9 and an 8bit transfer-encoding header when either body contains
        /// one of the four characters listed. Example: a plain body containing ı switches the whole
        /// message even when the HTML body lacks it. Null bodies are skipped.
        /// </summary>
        private static void ApplyTurkishFix(IInternalMailMessage emailMessage, string body, string htmlBody)
        {
            if ((body != null &&
                 body.IndexOfAny(new char[] { 'Ğ', 'İ', 'ğ', 'ı' }) !=
                 -1) ||
                (htmlBody != null &&
                 htmlBody.IndexOfAny(new char[] { 'Ğ', 'İ', 'ğ', 'ı' }) !=
                 -1))
            {
                emailMessage.Charset = "iso-8859-9";
                emailMessage.AddHeaderField("content-transfer-encoding", "8bit");
            }
        }

        /// <summary>
        /// Sent takes priority over inbox, and cabinet is the last choice. A named mailbox or
        /// normal folder then overrides FolderName. Being inside the cabinet clears both the sent
        /// and inbox flags last.
        /// </summary>
        private void SetFolderType(IInternalMailMessage emailMessage)
        {
            if (_message.BoxType == MessageBoxTypeConstants.egwOutgoing)
            {
                emailMessage.IsSent = true;
            }
            else if (_containingFolderType == FolderTypeConstants.egwMailbox || _insideMailbox)
            {
                emailMessage.IsInbox = true;
            }
            else if (_containingFolderType == FolderTypeConstants.egwCabinet)
            {
                // Example: a non-outgoing item straight in a cabinet folder gets FolderName
                // Cabinet. An item in a normal folder named Projects gets Projects, and with
                // _insideMailbox it is also marked inbox unless _insideCabinet clears that.
                emailMessage.FolderName = "Cabinet";
            }

            if (_containingFolderType == FolderTypeConstants.egwMailbox || _containingFolderType == FolderTypeConstants.egwNormal)
            {
                if (!string.IsNullOrEmpty(_folderName))
                {
                    emailMessage.FolderName = this._folderName;
                }
            }

            if (_insideCabinet)
            {
                emailMessage.IsSent = false;
                emailMessage.IsInbox = false;
            }
        }

        /// <summary>
        /// Marks mail shown on the checklist as a task: Complete when the checklist item is done
        /// and Flagged otherwise, with the due time copied unless it is the no-due-date value.
        /// Items not on the checklist are left unchanged.
        /// </summary>
        private void SetCheckListInfo(IInternalMailMessage emailMessage)
        {
            try
            {
                // Items that are not Mail4 throw on the cast. The exception is logged and the
                // message is kept without checklist data.
                Mail4 m4 = (Mail4)_message;

                if (m4.ShowOnChecklist)
                {
                    emailMessage.IsTask = true;
                    emailMessage.MailFlagStatus = m4.ChecklistCompleted ? MailFlagStatus.Complete : MailFlagStatus.Flagged;

                    // The no-due-date sentinel is never copied as a due time.
                    if (!m4.ChecklistDueDate.Equals(DateTimeUtility.GroupWiseNoDueDateTime))
                    {
                        emailMessage.FlagDueTime = m4.ChecklistDueDate;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Unexpected exception processing task info for message with ID: {0}, Class: {1}. Message is: {2}", _messageId, _message.ClassName, ex.Message);
            }
        }

        /// <summary>
        /// Builds the category list and assigns it only after the loop, so a failure on any
        /// category leaves appt.Categories unchanged. An appointment with no categories gets an
        /// empty list.
        /// </summary>
        private void SetAppointmentCategories(InternalRepeatingItem appt)
        {
            Categories apptCategories = null;
            try
            {
                _logger.Debug("Message Id {MessageId}. SetAppointmentCategories", _messageId);

                // Reads _appointment, so this must run after ProcessAppointmentMessage has set
                // that field.
                apptCategories = _appointment.Categories;
                List<ColoredCategory> cats = new List<ColoredCategory>();

                for (int i = 1; i < apptCategories.Count + 1; i++)
                {
                    Category cat = null;
                    try
                    {
                        cat = apptCategories.Item(i);
                        cats.Add(new ColoredCategory { Name = cat.Name});                        
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref cat);
                    }
                }

                appt.Categories = cats;
            }
            catch (Exception ex)
            {
                _logger.Warn("Unexpected exception processing appointmentcategories for message with ID: {0}, Class: {1}. Message is: {2}", _messageId, _message.ClassName, ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref apptCategories);
            }
        }

        /// <summary>
        /// Update the email message with categories
        /// </summary>
        /// <param name="emailMessage">
        /// The email message.
        /// </param>
        private void SetCategories(IInternalMailMessage emailMessage)
        {
            // Labels are added one at a time, so a failure part way keeps the labels already
            // added. The Mail4 cast fails for items without that interface, and this is logged
            // like any other failure.
            Categories messageCategories = null;
            try
            {
                _logger.Debug("Message Id {MessageId}. SetCategories", _messageId);

                messageCategories = ((Mail4)_message).Categories;
                for (int i = 1; i < messageCategories.Count + 1; i++)
                {
                    Category cat = null;
                    try
                    {
                        cat = messageCategories.Item(i);
                        emailMessage.AddLabel(cat.Name);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref cat);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(
                    "Unexpected exception processing categories for message with ID: {MessageId}, Class: {MessageClassName}. Message is: {ExMessage}",
                    _messageId,
                    _message.ClassName,
                    ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref messageCategories);
            }
        }

        /// <summary>
        /// Fills the message from GroupWise fields: recipients, mailer string, sender, body, date
        /// and subject. oversize matters only when ModifyMessages is on, and then the body becomes
        /// a notice carrying _messageId.
        /// </summary>
        private void GetMessageFromGroupWiseMessage(IInternalMailMessage emailMessage, bool oversize)
        {
            _logger.Debug("Message Id {MessageId}. GetMessageFromGroupWiseMessage", _messageId);
            this.AddRecipients(emailMessage);

            emailMessage.Mailer = VersionHelper.GetUserAgent();

            // FromName is set only from a non-empty display name. Otherwise it keeps the value the
            // message object starts with, and the address search below reads that value.
            if (!string.IsNullOrEmpty(_message.Sender.DisplayName))
            {
                emailMessage.FromName = _message.Sender.DisplayName;
            }

            string fromAddress = _message.Sender.EmailAddress;

            // When the sender address has no '@', an address is looked for inside the display
            // name. If one is found, it is removed from the name, along with surrounding quotes,
            // brackets and spaces.
            if (!fromAddress.Contains("@"))
            {
                string emailAddress = StringUtil.ExtractEmailAddress(emailMessage.FromName, true);

                if (StringUtil.IsValidEmail(emailAddress))
                {
                    fromAddress = emailAddress;

                    // Example: a name of the form Some Name <address> loses the address and
                    // becomes Some Name <>, and the trim then strips the angle brackets and the
                    // space from both ends, leaving Some Name.
                    string fromNameFixed = emailMessage.FromName.Replace(emailAddress, string.Empty).Trim(new char[] { ' ', '"', '\'', '<', '>' });

                    // The name is replaced only when something is left after the cleanup, so a
                    // name that was only an address stays as it was.
                    if (!string.IsNullOrWhiteSpace(fromNameFixed))
                    {
                        emailMessage.FromName = fromNameFixed;
                    }
                }
            }

            emailMessage.FromAddress = fromAddress;

            // We want to allow messages to be truncated here for crazy large messages.
            if (_configuration.ModifyMessages && oversize)
            {
                _logger.Debug("Message Id {MessageId}. Message body was too large, will be replaced", _messageId);
                emailMessage.Body = string.Format("The body of this message was removed as it is too large for transfer into the destination system. The original message ID was {0}. Please contact your system administrator for further information", _messageId);
            }
            else
            {
                emailMessage.Body = GetText((FormattedText2)_message.BodyText);

                // Without oversize the body is still measured in UTF-8 bytes against the same
                // limit. For example, 2,000,000 ASCII characters count as 2,000,000 bytes, while
                // the same number of two-byte characters count as 4,000,000.
                if (_configuration.ModifyMessages && Encoding.UTF8.GetByteCount(emailMessage.Body) > _configuration.GetMaxMessageSize(this._user.IsGroupOrPublicFolder()))
                {
                    _logger.Debug("Message Id {MessageId}. Message body was too large, will be replaced", _messageId);
                    emailMessage.Body = string.Format("The body of this message was removed as it is too large for transfer into the destination system. The original message ID was {0}. Please contact your system administrator for further information", _messageId);
                }
            }

            // ProcessMailMessage sets this date again from the same CreationDate after this method
            // returns.
            emailMessage.SetDate(_message.CreationDate.ToUniversalTime());
            emailMessage.Subject = GetText((FormattedText2)_message.Subject);
        }

        /// <summary>
        /// Returns an empty string for a null PlainText, so callers can store the result directly.
        /// </summary>
        private static string GetText(FormattedText2 text)
        {
            try
            {
                // GetText releases the COM wrapper it is passed, so a caller must not use that
                // FormattedText2 again afterwards.
                return text.PlainText ?? string.Empty;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref text);
            }
        }

        /// <summary>
        /// Adds each recipient as To, CC or Bcc by its target type, from the expanded or the
        /// addressed list. Failures here are not caught: they go to the caller after the COM
        /// wrappers are released.
        /// </summary>
        private void AddRecipients(IInternalMailMessage emailMessage)
        {
            _logger.Debug("Message Id {MessageId}. AddRecipients(IInternalMailMessage)", _messageId);

            Recipients recipients = null;
            try
            {
                _logger.Debug("Getting recipients. Expanded: {ConfigurationGroupWiseUseMailExpandedRecipients}", _configuration.GroupWiseUseMailExpandedRecipients);

                // Expanded recipients list group members, while Recipients keeps what was
                // addressed. The choice comes from configuration.
                if (_configuration.GroupWiseUseMailExpandedRecipients)
                {
                    recipients = _message.ExpandedRecipients;
                }
                else
                {
                    recipients = _message.Recipients;
                }

                _logger.Debug("Found {RecipientsCount} recipients", recipients.Count);
                // recipients.Count is read from COM on every loop check and not once before the
                // loop.
                for (int i = 1; i < recipients.Count + 1; i++)
                {
                    Recipient recipient = null;
                    try
                    {
                        _logger.Debug("Getting recipient {I}", i);

                        recipient = recipients.Item(i);
                        _logger.Debug(
                            "Obtained recipient: {RecipientDisplayName} ({RecipientEmailAddress}), {RecipientTargetType}",
                            recipient.DisplayName,
                            recipient.EmailAddress,
                            recipient.TargetType);

                        // Recipients with any other target type are not added.
                        if (recipient.TargetType == AddressTargetTypeConstants.egwTo)
                        {
                            emailMessage.AddTo(recipient.DisplayName, recipient.EmailAddress);
                        }
                        else if (recipient.TargetType == AddressTargetTypeConstants.egwCC)
                        {
                            emailMessage.AddCC(recipient.DisplayName, recipient.EmailAddress);
                        }
                        else if (recipient.TargetType == AddressTargetTypeConstants.egwBC)
                        {
                            emailMessage.AddBcc(recipient.DisplayName, recipient.EmailAddress);
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref recipient);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref recipients);
            }
        }

        /// <summary>
        /// The return value is always false, because hasRecipients is never set. Only display-free
        /// addresses are added.
        /// </summary>
        private bool AddRecipients(InternalAppointment appointmentMessage)
        {
            bool hasRecipients = false;

            _logger.Debug("Message Id {MessageId}. AddRecipients(InternalAppointment)", _messageId);

            Recipients recipients = null;
            try
            {
                // Always the expanded list, whatever GroupWiseUseMailExpandedRecipients says. The
                // target type is not read, so CC and Bcc addresses are added as To as well.
                recipients = _appointment.ExpandedRecipients;

                // Addresses are collected first, so each COM recipient is released before anything
                // is added to the appointment.
                List<string> recipientsList = new List<string>();

                for (int i = 1; i < recipients.Count + 1; i++)
                {
                    Recipient recipient = null;
                    try
                    {
                        recipient = recipients.Item(i);
                        recipientsList.Add(recipient.EmailAddress);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref recipient);
                    }
                }

                if (recipientsList.Count > 0)
                {
                    foreach (string element in recipientsList)
                    {
                        appointmentMessage.AddTo(element);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref recipients);
            }

            return hasRecipients;
        }

        /// <summary>
        /// Looks for a Mime.822 file attachment and, when it is large enough and within the limit,
        /// loads it into emailMessage. It returns NotFound, Oversize, Invalid or Valid; exceptions
        /// from COM calls go to the caller after the collection is released.
        /// </summary>
        private MimeMessageStatus GetMessageFromMimeAttachment(IInternalMailMessage emailMessage)
        {
            _logger.Debug("Message Id {MessageId}. GetMessageFromMimeAttachment", _messageId);

            bool hasMime = false;
            Attachments attachments = null;

            try
            {
                attachments = _message.Attachments;
                _logger.Debug(
                    "Message Id {MessageMessageID}, Raw Id: {MessageId}. Checking {AttachmentsCount} attachments",
                    _message.MessageID,
                    _messageId,
                    attachments.Count);
                // mimeSize ends up as the size of the last matching entry, and otherSizes sums
                // every other file, document reference and OLE attachment. Attached messages are
                // not counted.
                long mimeSize = 0;
                long otherSizes = 0;

                for (int i = 1; i < attachments.Count + 1; i++)
                {
                    Attachment2 attachment = null;
                    try
                    {
                        attachment = (Attachment2)attachments.Item(i);
                        if (attachment != null)
                        {
                            _logger.Debug(
                                "Checking attachment from Message: {0} title: {1}, Attachment type: {2}",
                                attachment.Parent.Parent.MessageID,
                                attachment.DisplayName,
                                attachment.ObjType);

                            if (attachment.ObjType == AttachmentTypeConstants.egwFile &&
                                attachment.fileName.Equals(StrMimeAttachment, StringComparison.InvariantCultureIgnoreCase))
                            {
                                _logger.Debug(
                                    "Has Mime attachment {AttachmentDisplayName}, Mime attachment size: {AttachmentAttachmentSize}",
                                    attachment.DisplayName,
                                    attachment.AttachmentSize);
                                hasMime = true;
                                mimeSize = attachment.AttachmentSize;
                            }
                            else if (
                                attachment.ObjType == AttachmentTypeConstants.egwFile ||
                                attachment.ObjType == AttachmentTypeConstants.egwDocumentReference ||
                                attachment.ObjType == AttachmentTypeConstants.egwOLE)
                            {
                                _logger.Debug(
                                    "Attachment title: {0}, Attachment type: {1}, Size: {2}",
                                    attachment.DisplayName,
                                    attachment.ObjType,
                                    attachment.AttachmentSize);
                                otherSizes +=
                                    attachment.AttachmentSize;
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref attachment);
                    }
                }

                // A missing MIME copy, or one below MimeMessageTooSmall bytes (so 0 or 1), gives
                // NotFound. The caller then builds the message from the GroupWise fields instead.
                if (!hasMime || mimeSize < MimeMessageTooSmall)
                {
                    _logger.Debug("Mime attachment not found or undersized: {MimeSize}", mimeSize);
                    return MimeMessageStatus.NotFound;
                }
                else
                {
                    // The size check subtracts the other attachments from the MIME copy's size
                    // because that copy already carries them. For example, a 30,000,000 byte MIME
                    // copy with 28,000,000 bytes of file attachments counts as a 2,000,000 byte
                    // message against the limit.
                    long messageSize = mimeSize - otherSizes;

                    // A size exactly at the limit passes. Only a larger one gives Oversize, and
                    // then no MIME bytes are read at all.
                    if (messageSize > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                    {
                        return MimeMessageStatus.Oversize;
                    }

                    // This second pass reads the bytes of the first matching MIME copy. Once
                    // SetFromMimeBytes accepts that copy the loop goes on, so any later matching
                    // entry is parsed as well and can replace it.
                    for (int i = 1; i < attachments.Count + 1; i++)
                    {
                        Attachment2 attachment = null;
                        try
                        {
                            attachment = (Attachment2)attachments.Item(i);

                            if (attachment != null && attachment.ObjType == AttachmentTypeConstants.egwFile &&
                                attachment.fileName.Equals(StrMimeAttachment, StringComparison.InvariantCultureIgnoreCase))
                            {
                                hasMime = true;

                                // The bytes come through a temp file in ReadAttachment, which can
                                // retry and then throw GroupWiseExporterException up to the
                                // caller.
                                byte[] attachmentBytes = ReadAttachment(attachment);

                                if (!emailMessage.SetFromMimeBytes(attachmentBytes))
                                {
                                    _logger.Warn(
                                        "Unable to load message with details: {0}, message will be created from GroupWise message",
                                        emailMessage.LastErrorText);
                                    // Returning from inside the loop still runs both finally
                                    // blocks, so the attachment and the collection are released.
                                    return MimeMessageStatus.Invalid;
                                }

                                // Assign the message ID in case it was not set
                                if (string.IsNullOrEmpty(emailMessage.MessageId))
                                {
                                    emailMessage.MessageId = _messageId;
                                }
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref attachment);
                        }
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
            }

            // Valid is returned only after a MIME copy has been found and parsed. Every other path
            // returns early.
            return MimeMessageStatus.Valid;
        }

        /// <summary>
        /// Adds the item's attachments to a message built from fields. The first text.htm becomes
        /// the HTML body, files, document references and OLE objects become data attachments within
        /// the size limits, and attached messages are exported by nested exporters. The HTML body
        /// step runs even with MigrateAttachments off, though ProcessMailMessage calls this only
        /// when it is on.
        /// </summary>
        private void AddAttachments(IInternalMailMessage emailMessage)
        {
            _logger.Debug("Message Id {MessageId}. AddAttachments", _messageId);

            // bigMessemory records that at least one attachment's bytes were loaded, so a full
            // FlushMemory(true) runs at the end.
            Attachments attachments = null;
            bool bigMessemory = false;

            try
            {
                attachments = _message.Attachments;
                _logger.Debug("Message Id {MessageId}, Raw Id {MessageMessageID}. Processing {AttachmentsCount} attachments", _messageId, _message.MessageID, attachments.Count);
                // Records whether a text.htm part has already been used as the body.
                bool hasBody = false;

                for (int i = 1; i < attachments.Count + 1; i++)
                {
                    Attachment2 attachment = null;
                    Message2 message = null;
                    try
                    {
                        attachment = (Attachment2)attachments.Item(i);

                        _logger.Debug(
                            "Checking attachment from message Id: {0}, name: {1}, attachment type: {2}, size: {3}",
                            attachment.Parent.Parent.MessageID,
                            attachment.DisplayName,
                            attachment.ObjType,
                            attachment.ObjType == AttachmentTypeConstants.egwFile ? attachment.AttachmentSize : -1);

                        // The MIME copy is never added as an ordinary attachment. A Mime.822 entry
                        // of message type still falls through to the attached-message branch
                        // below.
                        if (!attachment.fileName.Equals(
                            StrMimeAttachment,
                            StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (attachment.ObjType == AttachmentTypeConstants.egwFile ||
                                attachment.ObjType == AttachmentTypeConstants.egwDocumentReference ||
                                attachment.ObjType == AttachmentTypeConstants.egwOLE)
                            {
                                // Only the first text.htm becomes the HTML body. A later one is
                                // treated as an ordinary attachment.
                                if (attachment.fileName.ToLower(CultureInfo.InvariantCulture).Equals("text.htm") && !hasBody)
                                {
                                    // With PlainTextOnly the text.htm part is still consumed:
                                    // hasBody is set and the part becomes neither the body nor an
                                    // attachment.
                                    if (!_configuration.PlainTextOnly)
                                    {
                                        SetHtmlBody(emailMessage, attachment);
                                    }

                                    // else, do not set HTML attachment
                                    hasBody = true;
                                    continue;
                                }
                                
                                if (_configuration.MigrateAttachments)
                                {
                                    if (_configuration.DocumentsMigrationType != DocumentMigrationType.None)
                                    {
                                        // The per-message size limit applies only when documents
                                        // are being migrated. The overall GroupWise limit below
                                        // always applies. A negative size fails both checks and is
                                        // recorded as a removed ".oversize" placeholder.
                                        if (attachment.AttachmentSize < 0 ||
                                            attachment.AttachmentSize >
                                            this._configuration.GetMaxMessageSize(this._user.IsGroupOrPublicFolder()))
                                        {
                                            _logger.Debug(
                                                "Message Id {0}. Attachment '{1}' is oversize at {2}, ignoring",
                                                this._messageId,
                                                attachment.fileName,
                                                attachment.AttachmentSize);

                                            // The attachment is recorded as removed under its file
                                            // name with the .oversize argument, and its bytes are
                                            // never read.
                                            this.AddRemovedAttachment(
                                                emailMessage,
                                                attachment.fileName,
                                                ".oversize");
                                            continue;
                                        }
                                    }

                                    // Example: with GroupWiseMaxOverallAttachmentSize at
                                    // 50,000,000, a 60,000,000 byte attachment is recorded as
                                    // removed even when documents are not migrated, because this
                                    // check does not depend on DocumentsMigrationType.
                                    if (attachment.AttachmentSize < 0 ||
                                        attachment.AttachmentSize >
                                        this._configuration.GroupWiseMaxOverallAttachmentSize)
                                    {
                                        _logger.Warn(
                                            "Message Id {0}. Attachment '{1}' exceeds maximum possible attachment size at {2}, ignoring",
                                            this._messageId,
                                            attachment.fileName,
                                            attachment.AttachmentSize);

                                        this.AddRemovedAttachment(
                                            emailMessage,
                                            attachment.fileName,
                                            ".oversize");
                                        continue;
                                    }

                                    _logger.Debug(
                                        "Message Id {0}. Processing attachment '{1}' at size {2}",
                                        _messageId,
                                        attachment.fileName,
                                        attachment.AttachmentSize);
                                    // A read failure is not caught in this method. After the
                                    // finally releases the wrappers it reaches ProcessMailMessage,
                                    // whose exception filter decides whether the whole message is
                                    // retried.
                                    byte[] attachmentBytes = ReadAttachment(attachment);

                                    emailMessage.AddDataAttachment(
                                        attachment.fileName,
                                        attachmentBytes);
                                    bigMessemory = true;
                                }
                                // A file, document reference or OLE attachment not named Mime.822
                                // never reaches the attached-message branch, whether or not it was
                                // added.
                                continue;
                            }
                        }

                        // Do not add attached messages if Mime attachment - will already have been added as part of the original message Mime
                        if (attachment.ObjType == AttachmentTypeConstants.egwMessage)
                        {
                            try
                            {
                                // A failed cast is recorded as a removed attachment named Corrupt
                                // message attachment, and the loop moves on to the next
                                // attachment.
                                message = (Message2)attachment.Message;
                            }
                            catch (Exception ex)
                            {
                                this.AddRemovedAttachment(emailMessage, "Corrupt message attachment", ".removed");
                                _logger.Debug(
                                        "Message Id {MessageId}. Unable to add attached message, message is {ExMessage}",
                                        _messageId,
                                        ex.Message);
                                continue;
                            }

                            // The attached message gets its own ID, built from its raw ID plus the
                            // user, so its results do not collide with the parent's entry.
                            string attachedMessageId =
                                (attachment.Message).MessageID + "_" + _userId;
                            // A nested exporter with the same folder context handles the attached
                            // item. It is disposed at the end of the using block, and the finally
                            // below also releases message.
                            using (GroupWiseItemExporter processor = new GroupWiseItemExporter(
                                this._configuration,
                                message,
                                attachedMessageId,
                                this._folderName,
                                this._user,
                                this._containingFolderType,
                                this._isArchive,
                                this._insideMailbox,
                                this._insideCabinet))
                            {
                                // Statistics and the item result belong to the parent user and are
                                // fetched separately for each attached message.
                                IUserStatistics userStatistics =
                                    this._statisticsManager.GetUserStatistics(this._configuration, this._userId);

                                // Use a new ItemResult to record to attached message as the ID for the attached message in the token file will not match the token file entry (well, the raw ID will match)
                                ItemResultExport itemResult = new ItemResultExport(this._configuration, this._userId)
                                {
                                    Id = attachedMessageId,
                                    UserId = this._userId,
                                    Details =
                                        string.Format(
                                            "Date: {0}, Subject: {1}",
                                            message.CreationDate,
                                            message.Subject.PlainText)
                                };

                                // DetailedType is set only for email and calendar items. For any
                                // other type it keeps its default and the item is not processed
                                // further.
                                if (processor.MessageType == MessageType.Email)
                                {
                                    itemResult.DetailedType = MessageType.Email.ToString();
                                }
                                else if (processor.MessageType == MessageType.Calendar)
                                {
                                    itemResult.DetailedType = MessageType.Calendar.ToString();
                                }

                                try
                                {
                                    _logger.Debug(
                                        "Message Id {0}. Processing attached message with Id: {1}, message type is {2}",
                                        _messageId,
                                        attachedMessageId,
                                        processor.MessageType);
                                    if (processor.MessageType == MessageType.Email && this._user.ProcessMail)
                                    {
                                        _logger.Debug(
                                            "Message Id {MessageId}. Processing mail message",
                                            this._messageId);

                                        // ignoreDateRange and attached are both true, so an
                                        // attached mail is merged into the parent even when it
                                        // falls outside the date range.
                                        if (processor.ProcessMailMessage(userStatistics, true, true, 0))
                                        {
                                            // On success the attached message's body and its
                                            // attachments are merged into the parent. On a false
                                            // return nothing is merged and no result is saved.
                                            this.ProcessAttachmentBody(emailMessage, processor.EmailMessage);
                                        }
                                    }
                                    else if (
                                        this._configuration.GroupWiseMigrateAppointmentAttachments
                                        && processor.MessageType == MessageType.Calendar 
                                        && this._user.ProcessCalendar 
                                        && !processor.ItemHasBeenProcessed(this._userId))
                                    {
                                        // An attached appointment is not merged but saved on its
                                        // own, always into the main calendar, and only when it was
                                        // not already processed for this user. Its item result and
                                        // success count are recorded only when both processing and
                                        // Save succeed.
                                        if (processor.ProcessAppointmentMessage(CalendarType.MainCalendar) && processor.Save(true, null))
                                        {
                                            itemResult.Save(true);
                                            userStatistics.AppointmentExportSuccess++;
                                        }
                                    }
                                }
                                catch (OutOfMemoryException)
                                {
                                    // Out-of-memory errors pass straight up and fail the whole
                                    // message. Any other error is counted against the attached
                                    // item's type and saved as a failed result, and the parent
                                    // message goes on.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    if (processor.MessageType == MessageType.Email)
                                    {
                                        userStatistics.EmailExportFailure++;
                                    }
                                    else if (processor.MessageType == MessageType.Calendar)
                                    {
                                        userStatistics.AppointmentExportFailure++;
                                    }

                                    itemResult.Code = ItemResult.RESULT_FAILURE;
                                    itemResult.Reason = ex.Message;
                                    itemResult.Save(true);
                                    _logger.Warn(ex, "Message ID: {AttachmentMessageMessageID}. Exception processing attached message, message will be skipped", attachment.Message.MessageID);
                                }
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref attachment);
                        ComObjectReleaseUtil.Release(ref message);
                        // Memory is flushed after every attachment, because large attachment byte
                        // arrays build up across the loop.
                        MemoryUtils.FlushMemory(false);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref attachments);
                if (bigMessemory)
                {
                    // bigMessemory is set only when bytes were actually read and added, so a
                    // message whose attachments were all skipped gets only the per-attachment
                    // flushes.
                    MemoryUtils.FlushMemory(true);
                }
            }
        }

        /// <summary>
        /// Reads the text.htm bytes and sets them as the HTML body, decoded with the charset named
        /// inside the file.
        /// </summary>
        private void SetHtmlBody(IInternalMailMessage emailMessage, Attachment2 attachment)
        {
            byte[] attachmentBytes = ReadAttachment(attachment);
            // ReadCharset returns a name on every path: the parsed one when EncodingHelper knows
            // it, otherwise windows-1252.
            string charset = ReadCharset(attachmentBytes);
            try
            {
                emailMessage.SetHtmlBodyWithCharset(charset, attachmentBytes);
            }
            catch (Exception)
            {
                // If the declared charset is rejected, the same bytes are loaded again as
                // windows-1252.
                emailMessage.SetHtmlBodyWithCharset("windows-1252", attachmentBytes);
            }
        }

        /// <summary>
        /// Scans the HTML line by line for the first charset keyword that yields a non-empty name.
        /// The search is case-sensitive, so Charset or CHARSET is not found.
        /// </summary>
        private string ReadCharset(byte[] attachmentBytes)
        {
            try
            {
                // StreamReader decodes with its default UTF-8 and switches if a byte-order mark is
                // present.
                using (MemoryStream attachmentData = new MemoryStream(attachmentBytes))
                {
                    using (TextReader htmlFileStream = new StreamReader(attachmentData))
                    {
                        string htmlString = null;
                        int indexOfCharsetTag = -1;
                        while ((htmlString = htmlFileStream.ReadLine()) != null)
                        {
                            indexOfCharsetTag = htmlString.IndexOf("charset");
                            if (indexOfCharsetTag != -1)
                            {
                                StringBuilder charsetText = new StringBuilder();
                                // The skip covers "charset" plus one character, usually "=". The
                                // scan then keeps letters, digits, '_', '-' and ':' and stops at
                                // the first other character. The final character of the rest of
                                // the line is never read.
                                string possibleCharset = htmlString.Substring(indexOfCharsetTag + "charset".Length + 1);
                                // Example: content="text/html; charset=utf-8"> leaves the rest
                                // utf-8"> and the scan stops at the quote, giving utf-8. With
                                // charset="utf-8" the character after = is a quote, the name is
                                // empty, and the search goes on to later lines.
                                int i = 0;
                                while (i < possibleCharset.Length - 1)
                                {
                                    char ch = possibleCharset[i++];
                                    if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '-' && ch != ':')
                                    {
                                        break;
                                    }

                                    charsetText.Append(ch);
                                }

                                if (charsetText.Length > 0)
                                {
                                    string characterSet = charsetText.ToString();

                                    // A charset that was parsed but is unknown falls back to
                                    // windows-1252, and so does an HTML file with no charset at
                                    // all.
                                    if (EncodingHelper.CharSets.ContainsKey(characterSet.ToLowerInvariant()))
                                    {
                                        _logger.Debug("Parsed and located charset of '{PotentialCharset}' from attachment", characterSet);
                                        return characterSet;
                                    }

                                    _logger.Debug("Parsed of charset '{PotentialCharset}' from attachment, but unable to match using default", characterSet);
                                    return "windows-1252";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches a line that ends with the keyword itself, where Substring
                // would start past the end of the line; the result is then windows-1252.
                _logger.Warn(ex, "Unable to parse charset from HTML attachment");
            }

            return "windows-1252";
        }

        /// <summary>
        /// Merges a processed attached message into the parent, both its body and then each of its
        /// attachments.
        /// </summary>
        private void ProcessAttachmentBody(IInternalMailMessage emailMessage, IInternalMailMessage attachedMessage)
        {
            // When the attached message has both body forms, both are appended as alternatives.
            // With only one form, that form replaces the parent's body of the same kind.
            if (attachedMessage.HasPlainTextBody() && attachedMessage.HasHtmlBody())
            {
                // Example: a parent with a plain body and an attached message with both forms gets
                // a plain alternative of parent text, two line ends, the forwarded header and the
                // attached text, plus an HTML alternative built the same way.
                this.AddPlainTextAttachmentBody(emailMessage, attachedMessage, true);
                this.AddHtmlAttachmentBody(emailMessage, attachedMessage, true);
            }
            else if (attachedMessage.HasHtmlBody())
            {
                this.AddHtmlAttachmentBody(emailMessage, attachedMessage, false);
            }
            else if (attachedMessage.HasPlainTextBody())
            {
                _logger.Debug("Message Id {MessageId}. ProcessAttachmentMessage. Appending body to original message", _messageId);
                // With plain text only, the header and body are appended after a newline, leaving
                // the parent's existing body in place.
                emailMessage.AppendToBody(Environment.NewLine);
                emailMessage.AppendToBody(attachedMessage.GetForwardedHeader());
                emailMessage.AppendToBody(attachedMessage.GetPlainTextBody());
            }

            // The loop bound j is taken once from NumAttachments. Indexes run from 0 to j - 1,
            // unlike the COM collections, which start at 1.
            for (int j = attachedMessage.NumAttachments, k = 0; k < j; k++)
            {
                _logger.Debug("Message Id {MessageId}. ProcessAttachmentMessage. Adding other data attachment: {AttachedMessageGetAttachmentFilename(j)}", _messageId, attachedMessage.GetAttachmentFilename(k));
                emailMessage.AddDataAttachment(
                    attachedMessage.GetAttachmentFilename(k),
                    attachedMessage.GetAttachmentData(k));
            }
        }

        /// <summary>
        /// Builds the parent's plain text, when it has any, then two Windows line ends, the
        /// forwarded header and the attached plain body. With alternate the result is added as
        /// another plain alternative; otherwise it replaces the parent's Body.
        /// </summary>
        private void AddPlainTextAttachmentBody(IInternalMailMessage emailMessage, IInternalMailMessage attachedMessage, bool alternate)
        {
            _logger.Debug("Message Id {MessageId}. AddPlainTextAttachmentBody. Appending plain text body to original message", _messageId);
            StringBuilder sb = new StringBuilder();

            if (emailMessage.HasPlainTextBody())
            {
                sb.Append(emailMessage.GetPlainTextBody());
                sb.AppendWindowsEndOfLine();
                sb.AppendWindowsEndOfLine();
            }

            sb.Append(attachedMessage.GetForwardedHeader());
            sb.Append(attachedMessage.GetPlainTextBody());

            if (alternate)
            {
                emailMessage.AddPlainTextAlternativeBody(sb.ToString());
            }
            else
            {
                emailMessage.Body = sb.ToString();
            }
        }

        /// <summary>
        /// Works like the plain version, but when the parent has no HTML its plain body is first
        /// turned into HTML by GetModifiedHtmlBody. With neither body the result is just the
        /// attached HTML header and body.
        /// </summary>
        private void AddHtmlAttachmentBody(IInternalMailMessage emailMessage, IInternalMailMessage attachedMessage, bool alternate)
        {
            _logger.Debug("Message Id {MessageId}. AddHtmlAttachmentBody. Appending HTML body to original message", _messageId);
            StringBuilder sb = new StringBuilder();

            if (emailMessage.HasHtmlBody())
            {
                sb.Append(emailMessage.GetHtmlBody());
                sb.AppendWindowsEndOfLine();
                sb.AppendWindowsEndOfLine();
            }
            else if (emailMessage.HasPlainTextBody())
            {
                sb.Append(this.GetModifiedHtmlBody(emailMessage.GetPlainTextBody()));
                sb.AppendWindowsEndOfLine();
                sb.AppendWindowsEndOfLine();
            }

            sb.Append(attachedMessage.GetHtmlForwardedHeader());
            sb.Append(attachedMessage.GetHtmlBody());

            if (alternate)
            {
                emailMessage.AddHtmlAlternativeBody(sb.ToString());
            }
            else
            {
                emailMessage.SetHtmlBody(sb.ToString());
            }
        }

        private string GetModifiedHtmlBody(string messageText)
        {
            if (messageText == null)
            {
                // A null text is treated as one empty line, so the result is a single <br/>.
                messageText = string.Empty;
            }

            // The text is split only on CRLF. Lone LF breaks stay inside a line. Each piece gets a
            // trailing <br/>, so "a\r\nb" becomes "a<br/>b<br/>".
            string[] lines = Regex.Split(messageText, "\\r\\n");
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                sb.Append(line);
                sb.Append("<br/>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads an attachment's bytes, starting at retry zero.
        /// </summary>
        private byte[] ReadAttachment(Attachment2 attachment)
        {
            return this.ReadAttachment(attachment, 0);
        }

        private byte[] ReadAttachment(Attachment2 attachment, int retryCount)
        {
            _logger.Debug("Message Id {MessageId}. ReadAttachment", _messageId);
            // Each attempt, including each retry, gets its own temp file name and deletes that
            // file in its own finally, after any nested retry has returned.
            string tempFileName = this._configuration.StorageContext.GetTempFileName(this._configuration.ApplicationName);
            const int MaxRetries = 4;

            try
            {
                // The attachment can only be read by saving it to a temp file. The finally deletes
                // that file on every path and ignores errors from the delete.
                attachment.Save(tempFileName);
                return File.ReadAllBytes(tempFileName);
            }
            catch (OutOfMemoryException oem)
            {
                _logger.Error(oem, "OutOfMememoryException reading attachment messageId {MessageId}", _messageId);
                throw;
            }
            catch (Exception ex)
            {
                // A light memory flush runs after every failed attempt, including the last one.
                MemoryUtils.FlushMemory(false);

                // A failed read is retried recursively until retryCount passes MaxRetries, which
                // is 6 attempts in all. Then a GroupWiseExporterException reports the attachment
                // as corrupt.
                if (retryCount > MaxRetries)
                {
                    _logger.Warn(
                        "Message with ID {0}, Unable to save attachment '{1}' to disk. {2}",
                        _messageId,
                        attachment.DisplayName,
                        ex.Message);
                    // The new exception keeps the last failure as its inner exception. From
                    // AddAttachments it reaches ProcessMailMessage; from AddItemAttachments it is
                    // only logged.
                    throw new GroupWiseExporterException(
                        string.Format(
                            "Unable to migrate corrupt attachment '{0}'. {1}",
                            attachment.DisplayName,
                            ex.Message),
                        ex);
                }
                else
                {
                    return ReadAttachment(attachment, retryCount + 1);
                }
            }
            finally
            {
                try
                {
                    File.Delete(tempFileName);
                }
                catch (Exception)
                {
                }
            }
        }

        #region Test Support

        /// <summary>
        /// Returns a string field's value by name, or an empty string when the lookup throws or
        /// finds nothing. The value is read in the finally, after any lookup exception has been
        /// swallowed.
        /// </summary>
        public static string GetFieldValue(string name, Fields fields)
        {
            Field field = null;
            string s = string.Empty;
            try
            {
                field = fields.Item(name, FieldTypeConstants.egwString);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (field != null)
                {
                    s = field.Value.ToString();
                    ComObjectReleaseUtil.Release(ref field);
                }
            }

            if (s == null)
            {
                return string.Empty;
            }

            return s;
        }

        /// <summary>
        /// Joins the non-empty values of the named fields through AppendWindowsEndOfLine, in the
        /// order given. Empty and missing fields are left out.
        /// </summary>
        public static string GetConcatenatedFieldValues(string[] names, Fields fields)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string name in names)
            {
                string s = GetFieldValue(name, fields);
                if (!string.IsNullOrEmpty(s))
                {
                    sb.AppendWindowsEndOfLine(s);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Traces every field at Trace level by its name, or by its definition name when the name
        /// is empty. Failures on single fields are gathered into one warning at the end, while a
        /// failure of the enumeration itself is logged with its exception.
        /// </summary>
        public static void PrintFields(Fields fields)
        {
            bool allFieldsTraced = true;
            try
            {
                IEnumerator enumerator = fields.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    Field2 field = null;
                    try
                    {
                        field = (Field2)(enumerator.Current);

                        // Use the Field name if available
                        if (!string.IsNullOrEmpty(field.Name))
                        {
                            _logger.Trace("Field name: {FieldName}, Field value: {FieldValue}", field.Name, field.Value);
                        }
                        else
                        {
                            // hasValue records whether the definition name could be traced. If it
                            // could not, the field is traced with its empty name.
                            bool hasValue = false;
                            FieldDefinition2 fieldDefinition = null;
                            try
                            {
                                if (field.FieldDefinition != null)
                                {
                                    fieldDefinition = (FieldDefinition2)(field.FieldDefinition);

                                    if (fieldDefinition != null)
                                    {
                                        hasValue = true;
                                        _logger.Trace("Field Definition - Field name: {FieldDefName}, Field value: {FieldValue}", fieldDefinition.Name, field.Value);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                ComObjectReleaseUtil.Release(ref fieldDefinition);
                            }

                            if (!hasValue)
                            {
                                _logger.Trace("Missing Name - Field name: {FieldName}, Field value: {FieldValue}", field.Name, field.Value);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        allFieldsTraced = false;
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref field);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to trace all Fields");
            }

            if (!allFieldsTraced)
            {
                _logger.Warn("Unable to trace all Fields");
            }
        }

        /// <summary>
        /// Builds Name (address), replacing each part that cannot be read. When both reads throw,
        /// the result is Unknown Name (Unknown Address).
        /// </summary>
        public static string GetMessageSender(Message2 message)
        {
            StringBuilder sb1 = new StringBuilder();
            try
            {
                sb1.Append((message.Sender).DisplayName);
            }
            catch (Exception)
            {
                sb1.Append("Unknown Name");
            }

            try
            {
                sb1.Append(" (" + (message.Sender).EmailAddress + ")");
            }
            catch (Exception)
            {
                sb1.Append(" (Unknown Address)");
            }

            return sb1.ToString();
        }

        /// <summary>
        /// This getter and the ones below return StrUnknown instead of throwing when the property
        /// read fails.
        /// </summary>
        public static string GetMessageSubject(Message2 message)
        {
            try
            {
                return message.Subject.PlainText;
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        public static string GetMessageClassName(Message2 message)
        {
            try
            {
                return message.ClassName;
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        public static string GetMessageID(Message2 message)
        {
            try
            {
                return message.MessageID;
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        public static string GetMessageCreationDate(Message2 message)
        {
            try
            {
                DateTime d1 = message.CreationDate;
                // Formatted with the current culture's default date and time format.
                return d1.ToString();
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        public static string GetMessageDeliveredDate(Message2 message)
        {
            try
            {
                // DeliveredDate exists only on Mail7, so other kinds of item fail the cast and
                // give StrUnknown.
                DateTime d1 = ((Mail7)message).DeliveredDate;
                return d1.ToString();
            }
            catch (Exception)
            {
                return StrUnknown;
            }
        }

        #endregion
    }
}
