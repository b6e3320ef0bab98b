/*
 * Exports the items of one source mail-store folder: a folder object is built with flags
 * describing where the folder sits, then ProcessMail, ProcessCalendar or ProcessChecklist walks
 * its messages and passes each one to ProcessMessage. Depending on configuration, messages are
 * listed through a date-bounded quick-message collection or a filter-string search. ProcessMessage
 * applies date, type and location filters and drops duplicates through the caller's shared
 * exportedIds set. It also checks the skip list, the migration history and the destination
 * monitor, then hands the item to a GroupWiseItemExporter and records the result and statistics.
 * The static GetFullName helper builds the slash-separated folder path that is passed to the
 * exporter. COM objects are released in finally blocks so that a stop request or a failing item
 * does not leak them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Interop.GroupwareTypeLibrary;
using NLog;

namespace MelveVia.Migrate.Migration.GroupWise
{
	/// <summary>
	/// Wraps one source folder together with the flags that decide how its items are exported; all
	/// item processing state lives in the caller's exportedIds set and statistics, not in this
	/// object.
	/// </summary>
	internal class GroupWiseFolder
	{
		private static readonly Logger _logger = LogManager.GetLogger("GroupWiseFolder");

		private readonly Account8 _account;
		private readonly Folder6 _folder;
		/// <summary>
		/// Path passed to every item exporter; for calendar folders it is just the folder's own
		/// name. It can be null, which the log shows as "Mailbox", or empty when GetFullName was
		/// given the mailbox or a public folder.
		/// </summary>
		private string _fullName;
		private readonly string _userId;
		private readonly bool _isSentFolder;
		private readonly bool _isChecklist;
		private readonly bool _isArchive;
		private readonly bool _insideMailbox;
		private readonly bool _insideCabinet;
		private readonly UserConfiguration _userConfiguration;
		private readonly IImportMonitor _monitor;
		private readonly Configuration _configuration;
		/// <summary>
		/// For calendar folders the folderName argument is ignored and the name is read from the
		/// folder itself.
		/// </summary>
		public GroupWiseFolder(Configuration configuration, Account8 account,
			Folder6 folder,
			UserConfiguration userConfiguration,
			bool isSentFolder,
			bool isCalendarFolder,
			bool isChecklist,
			bool isArchive,
			bool insideMailbox,
			bool insideCabinet,
			bool rootFolder,
			string folderName,
			IImportMonitor monitor)
		{
			this._configuration = configuration;
			this._account = account;
			this._userConfiguration = userConfiguration;
			this._folder = folder;
			_isSentFolder = isSentFolder;
			_insideMailbox = insideMailbox;
			_insideCabinet = insideCabinet;
			_isChecklist = isChecklist;
			// The import name is appended to every message ID and used as the user key for
			// results, skip and history lookups.
			_userId = _userConfiguration.ImportName;

			if (isCalendarFolder)
			{
				SetCalendarName(_folder);
			}
			else
			{
				_fullName = folderName;
			}
			_isArchive = isArchive;
			_monitor = monitor;
		}

		/// <summary>
		/// True only for folders shared into this account by someone else; ProcessMail skips these
		/// so that another user's items are not exported.
		/// </summary>
		public static bool IsSharedIncomingFolder(Folder6 folder)
		{
			if (folder.Shared == SharedFolderConstants.gfSharedFolderIncoming)
				return true;

			return false;
		}

		/// <summary>
		/// Cabinet and public folders count as mail folders here, alongside ordinary mail folders
		/// and the mailbox root.
		/// </summary>
		internal static bool IsMailFolder(FolderTypeConstants folderType)
		{
			return folderType == FolderTypeConstants.gfMailFolder ||
				folderType == FolderTypeConstants.gfMailbox ||
				folderType == FolderTypeConstants.gfPublicFolder ||
				folderType == FolderTypeConstants.gfCabinet;
		}

		private bool IsMailFolder()
		{
			return IsMailFolder(_folder.ObjType);
		}

		private bool IsContactsFolder()
		{
			if (_folder.ObjType == FolderTypeConstants.gfAddressBook)
				return true;

			return false;
		}

		private bool IsChecklistFolder()
		{
			if (_folder.ObjType == FolderTypeConstants.gfToDos)
				return true;

			return false;
		}

		private void SetCalendarName(Folder6 folder)
		{
			_fullName = folder.Name;
		}

		/// <summary>
		/// The list starts with the folder's own name and parent names are appended upward, so the
		/// root ends up last. The list is then read backwards and joined with "/". Example: folder
		/// Reports under Projects under the mailbox named Mailbox, with mailboxFolderName
		/// "Mailbox", gives [Reports, Projects, Mailbox], skips Mailbox and returns
		/// "Projects/Reports". If the only name equals mailboxFolderName, the result is null.
		/// </summary>
		public static string GetFullName(Configuration configuration, Folder6 folder,
			string mailboxFolderName, ref bool insideMailbox, ref bool isRootFolder, ref bool insideCabinet)
		{
			var folderNames = new List<string> { folder.Name };
			Interop.GroupwareTypeLibrary.Folder parentOfFolder = null;
			// Reading ParentFolder is only a probe for the root: if it throws, the folder is
			// treated as a root. The object is released at once and isRootFolder is never set back
			// to false.
			try
			{
				parentOfFolder = folder.ParentFolder;
			}
			catch (Exception)
			{
				isRootFolder = true;
			}
			finally
			{
				ComObjectReleaseUtil.Release(ref parentOfFolder);
			}

			// The mailbox itself and public folders map to an empty path and return before
			// insideCabinet is touched; only the mailbox case sets insideMailbox.
			if (folder.ObjType == FolderTypeConstants.gfMailbox)
			{
				insideMailbox = true;
				return string.Empty;
			}
			else if (folder.ObjType == FolderTypeConstants.gfPublicFolder)
			{
				return string.Empty;
			}

			// Locals are needed because a lambda cannot capture ref parameters; they are copied
			// back after the walk.
			bool insideMailBoxLocal = false;
			bool insideCabinetLocal = false;

			GroupWiseFolderUtil.CollectParentFolderNames(folder, (parentFolder) =>
			{
				// Cabinet names become part of the path only when
				// GroupWiseMaintainCabinetNameInFolderHierarchy is set; public folders and other
				// parent types never appear.
				if (parentFolder.ObjType == FolderTypeConstants.gfMailFolder ||
					parentFolder.ObjType == FolderTypeConstants.gfMailbox ||
					(configuration.GroupWiseMaintainCabinetNameInFolderHierarchy &&
					parentFolder.ObjType == FolderTypeConstants.gfCabinet))
				{
					folderNames.Add(parentFolder.Name);
				}

				if (parentFolder.ObjType == FolderTypeConstants.gfMailbox)
				{
					insideMailBoxLocal = true;
				}

				if (configuration.GroupWiseMaintainCabinetNameInFolderHierarchy &&
					parentFolder.ObjType == FolderTypeConstants.gfCabinet)
				{
					insideCabinetLocal = true;
				}
			});

			insideMailbox = insideMailBoxLocal;
			insideCabinet = insideCabinetLocal;

			string fullName = null;
			string characterSeparator = "/";

			for (int i = folderNames.Count - 1; i >= 0; i--)
			{
				var addCharacterSeparator = true;
				// Only the top-most collected name is compared with mailboxFolderName, so a deeper
				// folder with the same name is kept.
				if (i == folderNames.Count - 1 &&
					folderNames[i].Equals(mailboxFolderName))
				{
					addCharacterSeparator = false;
				}

				// The folder's own name comes last and gets no trailing separator.
				if (i == 0)
				{
					characterSeparator = string.Empty;
				}

				if (addCharacterSeparator)
				{
					fullName += folderNames[i].Trim() + characterSeparator;
				}
			}

			_logger.Trace("{FolderName} mapped to {FullName}", folder.Name, fullName);
			return fullName;
		}

		/// <summary>
		/// Calendar and checklist processing both pass processingMailbox as false, so appointment
		/// dates and appointment filters apply instead of mail ones.
		/// </summary>
		public void ProcessCalendar(IUserStatistics statistics, CalendarType calendarType, ref HybridSet<string> exportedIds)
		{
			ProcessMessages(statistics, false, calendarType, ref exportedIds);
		}

		public void ProcessChecklist(IUserStatistics statistics,
			ref HybridSet<string> exportedIds)
		{
			ProcessMessages(statistics, false, CalendarType.None, ref exportedIds);
		}

		public void ProcessMail(IUserStatistics statistics, ref HybridSet<string> exportedIds)
		{
			// Address books, task lists and other non-mail folder types are rejected here before
			// any message is listed.
			if (!IsMailFolder())
			{
				_logger.Debug("ProcessMail called on non-message folder, not processing");
				return;
			}

			if (IsSharedIncomingFolder(_folder))
			{
				_logger.Debug("ProcessMail called on incoming shared folder, and shared folders will not be migrated");
				return;
			}

			ProcessMessages(statistics, true, CalendarType.None, ref exportedIds);
		}

		/// <summary>
		/// Shared and address-book folders are never listed. Checklists always use the
		/// quick-message path. When AlternateMessageExport matches neither Recommended nor
		/// FilterExportMode, no items are processed.
		/// </summary>
		private void ProcessMessages(IUserStatistics statistics, bool processingMailbox,
			CalendarType calendarType, ref HybridSet<string> exportedIds)
		{
			if (_folder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.gfShared ||
			 _folder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.gfAddressBook)
			{
				_logger.Debug("Unable to refresh folder due to object type");
				return;
			}

			_logger.Debug("Processing message folder: {FullName}", _fullName == null ? "Mailbox" : _fullName);

			if (_isChecklist ||
				_configuration.AlternateMessageExport == MessageExportMethod.Recommended)
			{
				_logger.Debug("Using recommended message export. Pre-folder refresh");
				QuickMessages quickMessages = null;
				try
				{
					// Only the lower date bound is applied here, EmailFromDate for mail and
					// AppointmentsFromDate otherwise; the upper bound is enforced per item in
					// ProcessMessage.
					quickMessages = _folder.GetQuickMessagesCollection(
						processingMailbox == true ? _configuration.EmailFromDate : _configuration.AppointmentsFromDate,
						QuickMessagesCreationConstants.gfCreatePartial);
					_logger.Debug("Processing {MessagesCount} messages from folder", quickMessages.Count);

					// The COM collection is 1-based, so positions run from 1 to Count inclusive.
					for (int i = 1; i < quickMessages.Count + 1; i++)
					{
						// A stop request is checked before each item and thrown as an exception so
						// that the finally blocks release the collection while unwinding.
						if (Controller.Stop)
						{
							throw new GroupWiseExporterException("Export stopped");
						}

						QuickMessage2 qmsg = null;
						Message2 msg = null;
						try
						{
							// If an item cannot be fetched, an error result is recorded and the
							// loop moves on to the next position instead of aborting the folder.
							qmsg = (QuickMessage2)quickMessages.Item(i);
							msg = (Message2)qmsg.Message;
						}
						catch (Exception ex)
						{
							_logger.Warn("Unable to get message at position {I}, message is: {MexMessage}",
								i, ex.Message);
							ItemResult.SaveMessageError(_configuration, statistics, _userId,
								string.Format("Unable to get message at position {0}. Is the POA connection still active?",
								i), ex, null);
							ComObjectReleaseUtil.Release(ref qmsg);
							ComObjectReleaseUtil.Release(ref msg);
							continue;
						}
						try
						{
							ProcessMessage(statistics, processingMailbox,
								_insideMailbox,
								calendarType,
								exportedIds,
								msg);
						}
						finally
						{
							ComObjectReleaseUtil.Release(ref qmsg);
							ComObjectReleaseUtil.Release(ref msg);

							// Runs in finally, so the crash-restart marker for the current item is
							// cleared even when ProcessMessage throws.
							if (_configuration.AutoRestartCrashedUsers)
							{
								//clear the currently working on item now that this item is complete
								InternalProcessingItem.Delete(_configuration, _userId);
							}
						}
					}
				}
				finally
				{
					ComObjectReleaseUtil.Release(ref quickMessages);
				}
			}
			else if (_configuration.AlternateMessageExport == MessageExportMethod.FilterExportMode)
			{
				// Unlike the quick-message path, the filter string bounds both ends of the date
				// range.
				var filter = processingMailbox ?
					GetFindMessagesFilter(_configuration) :
					GetFindAppointmentsFilter(_configuration);

				_logger.Debug("Using filtered message export. Getting messages with filter: {FilterString}", filter);

				MessageList messageList = null;

				try
				{
					messageList = _folder.FindMessages(filter);
					_logger.Debug("Processing {MessagesCount} messages from folder", messageList.Count);

					// Same 1-based iteration, stop check and per-item error handling as the
					// quick-message loop.
					for (int i = 1; i < messageList.Count + 1; i++)
					{
						if (Controller.Stop)
						{
							throw new GroupWiseExporterException("Export stopped");
						}

						Message2 msg = null;
						try
						{
							msg = (Message2)messageList.Item(i);
						}
						catch (Exception ex)
						{
							_logger.Warn("Unable to get message at position {I}, message is: {MexMessage}",
								i, ex.Message);
							ItemResult.SaveMessageError(_configuration, statistics, _userId,
								string.Format("Unable to get message at position {0}. Is the POA connection still active?",
								i), ex, null);
							ComObjectReleaseUtil.Release(ref msg);
							continue;
						}

						try
						{
							ProcessMessage(statistics, processingMailbox,
								_insideMailbox,
								calendarType,
								exportedIds,
								msg);
						}
						finally
						{
							ComObjectReleaseUtil.Release(ref msg);

							if (_configuration.AutoRestartCrashedUsers)
							{
								//clear the currently working on item now that this item is complete
								InternalProcessingItem.Delete(_configuration, _userId);
							}
						}
					}
				}
				finally
				{
					ComObjectReleaseUtil.Release(ref messageList);
				}
			}
		}

		/// <summary>
		/// Runs the per-item pipeline in order: ID and memory checks, type and date filtering, ID
		/// suffixing and de-duplication, then the skip-list, history and destination checks. Only
		/// after those does the exporter matching the item type run. Any early return leaves no
		/// result saved unless a check explicitly saves one.
		/// </summary>
		private void ProcessMessage(IUserStatistics statistics,
				bool processingMailbox, bool insideMailbox,
				CalendarType calendarType,
				HybridSet<string> exportedIds,
				Message2 groupwiseMessage)
		{
			string messageId = GroupWiseItemExporter.GetMessageID(groupwiseMessage);
			_logger.Debug("Starting to process message with ID: {0}, Creation Date: {1}, Delivered Date: {2}, Sender: {3}, Subject: {4}, Message Class: {5} ",
				messageId,
				GroupWiseItemExporter.GetMessageCreationDate(groupwiseMessage),
				GroupWiseItemExporter.GetMessageDeliveredDate(groupwiseMessage),
				GroupWiseItemExporter.GetMessageSender(groupwiseMessage),
				GroupWiseItemExporter.GetMessageSubject(groupwiseMessage),
				GroupWiseItemExporter.GetMessageClassName(groupwiseMessage));

			// "Unknown" is the value GetMessageID yields when no ID can be read; such items cannot
			// be tracked, so they are dropped.
			if (messageId.Equals("Unknown"))
			{
				_logger.Warn("Unable to obtain message ID, cannot process item ");
				return;
			}

			MemoryUtils.CheckMemoryAvailableToPerformOperation(this._configuration, _logger, groupwiseMessage.MessageID);

			// Captures messageId as a variable, so the error is saved under the suffixed ID (with
			// user and task suffixes) current at the time of the call. The one-second sleep runs
			// after every failure.
			void ProcessError(GroupWiseItemExporter itemExporter, ItemResultExport itemResult, Exception ex)
			{
				if (itemExporter.MessageType == MessageType.Email)
				{
					statistics.EmailExportFailure++;
				}
				else if (itemExporter.MessageType == MessageType.Calendar)
				{
					statistics.AppointmentExportFailure++;
				}
				else if (itemExporter.MessageType == MessageType.Task)
				{
					statistics.TaskExportFailure++;
				}
				var message = ex.Message;

				// For errors other than null references, the account's last error code is appended
				// when one is available.
				if (!(ex is NullReferenceException))
				{
					var code = GetLastError();
					if (!string.IsNullOrEmpty(code))
					{
						message += " Code: " + code;
					}
				}

				ItemExporterBase.SaveItemError(
					itemResult,
					messageId,
					itemExporter.MessageType,
					ItemResult.RESULT_FAILURE,
					message,
					ex);
				Thread.Sleep(1000);
			}

			// Makes IDs unique per user: base ID "A1" for import name "u1" becomes "A1_u1", and
			// "A1_u1_Task" for tasks.
			messageId += "_" + _userId;

			// Both objects are released in the outer finally, on every return path.
			Folders folders = null;
			Note7 note = null;

			try
			{
				if (processingMailbox)
				{
					if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId,
						groupwiseMessage.Subject?.PlainText, groupwiseMessage.CreationDate))
					{
						return;
					}

					if (!GroupwiseHelper.CanProcessMailMessage(_configuration, _folder, groupwiseMessage, _logger))
						return;
				}
				else
				{
					if (!_isChecklist)
					{
						// Appointments are checked against the date range, then against their
						// enclosing folders. If any enclosing correspondence or outbox folder is
						// the current folder, the item is processed. Otherwise a correspondence or
						// outbox folder elsewhere causes it to be skipped. Enclosing folders of
						// other types do not change the decision.
						var appointment = groupwiseMessage as Appointment6;
						if (appointment != null)
						{
							if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, messageId, string.Empty, string.Empty, appointment.StartDate))
							{
								return;
							}

							folders = groupwiseMessage.EnclosingFolders;
							var processItem = true;
							foreach (Folder folder in folders)
							{
								if (folder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.gfCorrespondence ||
									folder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.gfOutbox)
								{
									if (_folder.FolderID != folder.FolderID)
									{
										_logger.Debug("Item is contained in other folder than processing folder ({FFolderID}/{FolderFolderID}): {MessageId} ",
											folder.FolderID, _folder.FolderID, messageId);
										processItem = false;
									}
									else
									{
										processItem = true;
										break;
									}
								}
							}
							if (!processItem)
							{
								_logger.Debug("Item ignored.");
								return;
							}
						}
						else
						{
							// Notes are kept only when GroupWiseMessageNotes is set, with both
							// appointment date bounds inclusive.
							if (groupwiseMessage is Note7 && _configuration.GroupWiseMessageNotes)
							{
								//notes cannot be filtered by the filter string
								note = (Note7)groupwiseMessage;
								if (note.StartDate < _configuration.AppointmentsFromDate ||
									note.StartDate > _configuration.AppointmentsToDate)
								{
									_logger.Debug("Note outside date range, skipping: {MessageId}", messageId);
									return;
								}
							}
							else
							{
								// Any other item type in a calendar folder is kept only if it is a
								// task.
								if (!(groupwiseMessage is Task5))
								{
									_logger.Debug("Message will not be migrated due to settings, skipping: {MessageId}", messageId);
									return;
								}
							}
						}
					}
				}

				// The task suffix stops a task from colliding in exportedIds with a non-task item
				// that has the same base ID.
				if (_isChecklist ||
					groupwiseMessage is Task5)
				{
					messageId += "_Task";
				}

				// exportedIds is shared by the caller across folders, so an item that appears in
				// several folders is exported only once.
				if (!exportedIds.Add(messageId))
				{
					_logger.Debug("Message already processed, skipping: {MessageId}", messageId);
					return;
				}

				using (GroupWiseItemExporter itemExporter = new GroupWiseItemExporter(_configuration,
					groupwiseMessage, messageId,
					_fullName,
					_userConfiguration,
					_folder.ObjType,
					_isArchive,
					_insideMailbox,
					_insideCabinet))
				{
					// Items that previously caused a fatal crash are recorded as already migrated,
					// using the stored reason, instead of being retried.
					if (_configuration.AutoRestartCrashedUsers &&
						UserExporterBase.SkipsIds.ContainsKey(messageId))
					{
						_logger.Debug("Item with id '{MessageId}' already previously fatally failed, skipping", messageId);

						ItemResult.SaveAlreadyMigratedResult(
							this._configuration,
							statistics,
							messageId,
							_userId,
							itemExporter.MessageType,
							true,
							false, //still exists
							UserExporterBase.SkipsIds[messageId]);
						return;
					}

					if (DIProvider.Resolve<IMigrationHistoryWorkerManager>()
						.HadHistoryResult(this._configuration, _userId, messageId))
					{
						_logger.Debug("Item with id '{MessageId}' has already been migrated, skipping", messageId);

						ItemResult.SaveAlreadyMigratedResult(
							this._configuration,
							statistics,
							messageId,
							_userId,
							itemExporter.MessageType,
							true,
							true,
							"Already Migrated");
						return;
					}

					// The destination lookup always uses MessageType.Email, whatever the item's
					// actual type.
					if (_monitor?.HadDestinationItem(MessageType.Email, messageId) == true)
					{
						_logger.Debug("Item with Id '{Id}' has already been migrated as identified by destination matched ID, skipping", messageId);

						ItemResult.SaveAlreadyMigratedResult(
							this._configuration,
							statistics,
							messageId,
							_userConfiguration.ImportName,
							itemExporter.MessageType,
							true,
							true,
							"Already Exists");
						return;
					}

					// Calendar items met during mail processing are dropped here, after their ID
					// has already been added to exportedIds.
					if (processingMailbox && itemExporter.MessageType == MessageType.Calendar)
						return;

					var itemResult =
						ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId, itemExporter.MessageType);
					itemResult.Details = $"Date: {groupwiseMessage.CreationDate}, Subject: {groupwiseMessage.Subject?.PlainText}";

					try
					{
						// For each type, a failed process or Save skips the result save and the
						// success count. An item already processed is still saved with the exists
						// code and counted as a success. Types whose processing flag is off fall
						// through with no result.
						bool saveResult = true;

						if (itemExporter.MessageType == MessageType.Task &&
							_userConfiguration.ProcessTasks)
						{
							if (!itemExporter.ItemHasBeenProcessed(_userId))
							{
								if (itemExporter.ProcessTaskMessage())
								{
									if (!itemExporter.Save(true))
									{
										saveResult = false;
									}
								}
								else
								{
									saveResult = false;
								}
							}
							else
							{
								itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
								itemResult.Reason = "Task already exists";
							}

							if (saveResult)
							{
								itemResult.Save(true);
								statistics.TaskExportSuccess++;
							}
						}
						else if (itemExporter.MessageType == MessageType.Email &&
							_userConfiguration.ProcessMail)
						{
							if (!itemExporter.ItemHasBeenProcessed(_userId))
							{
								if (itemExporter.ProcessMailMessage(statistics))
								{
									if (!itemExporter.Save(true))
									{
										saveResult = false;
									}
								}
								else
								{
									saveResult = false;
								}
							}
							else
							{
								itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
								itemResult.Reason = "Email already exists";
							}

							if (saveResult)
							{
								itemResult.Save(true);
								statistics.EmailExportSuccess++;

								// Only emails are reported to the import monitor, with the
								// exporter's original size.
								_monitor?.CheckImport(messageId, itemExporter.OriginalSize, statistics,
									MessageType.Email);
							}
						}
						else if (itemExporter.MessageType == MessageType.Calendar &&
							!_isSentFolder &&
							_userConfiguration.ProcessCalendar)
						{
							if (!itemExporter.ItemHasBeenProcessed(_userId))
							{
								if (itemExporter.ProcessAppointmentMessage(calendarType))
								{
									if (!itemExporter.Save(true))
									{
										saveResult = false;
									}
								}
								else
								{
									saveResult = false;
								}
							}
							else
							{
								itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
								itemResult.Reason = "Appointment already exists";
							}

							if (saveResult)
							{
								itemResult.Save(true);
								statistics.AppointmentExportSuccess++;
							}
						}
						return;
					}
					catch (OutOfMemoryException ex)
					{
						_logger.Error(ex, "ProcessMessage error");
						if (itemExporter != null && itemExporter.EmailMessage != null)
						{
							itemExporter.EmailMessage.Dispose();
						}
						ProcessError(itemExporter, itemResult, ex);
						return;
					}
					catch (Exception ex)
					{
						ProcessError(itemExporter, itemResult, ex);
						return;
					}
				}
			}
			finally
			{
				ComObjectReleaseUtil.Release(ref folders);
				ComObjectReleaseUtil.Release(ref note);
			}
		}

		/// <summary>
		/// Reads the account's last error text; any failure while reading it yields an empty
		/// string, so error reporting never throws here.
		/// </summary>
		private string GetLastError()
		{
			try
			{
				return _account.get_AccountProperty(AccountPropertiesConstants.gfAPLastError);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Dates are formatted as yyyy/MM/dd with the invariant culture, so the separators stay
		/// slashes on any locale. Times are dropped and both bounds are inclusive.
		/// </summary>
		internal static string GetFindMessagesFilter(Configuration configuration)
		{
			return "(MAIL AND CREATE_DATE >= " +
					configuration.EmailFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) +
					") AND (MAIL AND CREATE_DATE <= " +
					configuration.EmailToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ")";
		}

		/// <summary>
		/// Same layout as the mail filter, but it tests START_DATE of appointments against the
		/// appointment date range.
		/// </summary>
		internal static string GetFindAppointmentsFilter(Configuration configuration)
		{
			return "(APPOINTMENT AND START_DATE >= " +
					configuration.AppointmentsFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) +
					") AND (APPOINTMENT AND START_DATE <= " +
					configuration.AppointmentsToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + ")";
		}
	}
}
