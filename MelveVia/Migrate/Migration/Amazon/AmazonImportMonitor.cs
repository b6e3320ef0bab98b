/*
 * Imports one user's data into Amazon cloud storage during a migration. PreProcess must run first:
 * it processes the user record, then creates one importer per selected content kind, each with its
 * own storage service typed by StorageObjectType, and leaves the rest null. The caller then feeds
 * ids through CheckImport, which queues them per message type and hands full document and mail
 * batches to a background thread. ProcessStoredIds then flushes what remains. Calendar, contact,
 * task and note imports run directly through their Process methods, and the stream getters and
 * user arrive through the explicit interface properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using MelveVia.Migrate.Migration.Core.Storage.Import;
using NLog;
using Thread = System.Threading.Thread;

namespace MelveVia.Migrate.Migration.Amazon
{
	public sealed class AmazonImportMonitor: MonitorBase, IImportMonitor
	{
		private static readonly Logger _logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Amazon.AmazonImportMonitor");

		/// <summary>
		/// Each importer field stays null unless PreProcess found the matching User flag set, and
		/// every method that uses one checks it for null first.
		/// </summary>
		private CloudStorageDocumentImporter _cloudStorageDocumentImporter;
		private CloudStorageMailImporter _cloudStorageMailImporter;
		private CloudStorageCalendarImporter _cloudStorageCalendarMonitor;
		private CloudStorageAppointmentImporter _cloudStorageAppointmentMonitor;
		private CloudStorageAddressBookImporter _cloudStorageAddressBookImporter;
		private CloudStorageGroupImporter _cloudStorageGroupImporter;
		private CloudStorageGroupMemberImporter _cloudStorageGroupMemberMonitor;
		private CloudStorageContactImporter _cloudStorageContactMonitor;
		private CloudStorageTaskImporter _cloudStorageTaskImporter;
		private CloudStorageNotesImporter _cloudStorageNotesImporter;
		private CloudStorageSpaceImporter _cloudStorageSpaceImporter;

		private bool _isDisposed;

		#region public members

		/// <summary>
		/// This is the only constructor. At present there is no work needed in the constructor but one needs to pass on the cancel param (configuration)
		/// </summary>
		/// <param name="configuration">object that stores all the parameters collected by the user</param>
		public AmazonImportMonitor(Configuration configuration)
		{
			_configuration = configuration;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only records that disposal took place; the importers and the import thread are not
		/// touched here.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
			}
		}

		#region IImportMonitor Members

		public void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
		{
			// Setup runs under SyncRoot, the same lock CheckImport and ProcessStoredIds take, so
			// importers are not replaced while ids are being queued or flushed.
			lock (SyncRoot)
			{
				//Start Preparing for Migration
				var cloudStorageService = new AmazonCloudStorageService(_configuration, false);
				var monitor = new CloudStorageUserImporter(_configuration, User, cloudStorageService);
				monitor.Init();
				monitor.ProcessUser();

				// A document importer is also built for a mail-only user when
				// DocumentsMigrationType is Drive, so ImportDocuments and the batch thread find it
				// non-null in that case.
				if (User.ProcessDocuments || (User.ProcessMail && _configuration.DocumentsMigrationType == DocumentMigrationType.Drive))
				{
					var documentCloudStorageService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Document);
					_cloudStorageDocumentImporter = new CloudStorageDocumentImporter(_configuration, User, statistics, documentCloudStorageService);
				}

				// Google Chat shares the mail importer and its Mail storage type;
				// HadDestinationItem also routes GoogleChat lookups to this importer.
				if (User.ProcessMail || User.ProcessGoogleChat)
				{
					var mailAndChatCloudStorageService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Mail);
					_cloudStorageMailImporter = new CloudStorageMailImporter(_configuration, User, statistics, mailAndChatCloudStorageService);
				}

				// Calendar selection builds two importers, one for calendars and one for the
				// appointments that ProcessCalendar imports per calendar.
				if (User.ProcessCalendar)
				{
					var calendarService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Calendar);
					_cloudStorageCalendarMonitor = new CloudStorageCalendarImporter(_configuration, User, statistics, calendarService);

					var appointmentService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Appointment);
					_cloudStorageAppointmentMonitor = new CloudStorageAppointmentImporter(_configuration, User, statistics, appointmentService);
				}

				// Contacts need four importers, for address books, groups, group members and
				// contacts, which ProcessContacts drives in a fixed order.
				if (User.ProcessContacts)
				{
					var addressBookService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.AddressBook);
					_cloudStorageAddressBookImporter = new CloudStorageAddressBookImporter(_configuration, User, statistics, addressBookService);

					var groupService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Group);
					_cloudStorageGroupImporter = new CloudStorageGroupImporter(_configuration, User, statistics, groupService);

					var groupMemberService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.GroupMember);
					_cloudStorageGroupMemberMonitor = new CloudStorageGroupMemberImporter(_configuration, User, statistics, groupMemberService);

					var contactService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Contact);
					_cloudStorageContactMonitor = new CloudStorageContactImporter(_configuration, User, statistics, contactService);
				}

				if (User.ProcessTasks)
				{
					var taskService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Task);
					_cloudStorageTaskImporter = new CloudStorageTaskImporter(_configuration, User, statistics, taskService);
				}

				if (User.ProcessNotes)
				{
					var noteService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Note);
					_cloudStorageNotesImporter = new CloudStorageNotesImporter(_configuration, User, statistics, noteService);
				}

				// The space importer is given a service of type DirectMessageSpace.
				if (User.ProcessChannels)
				{
					var spaceService = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.DirectMessageSpace);
					_cloudStorageSpaceImporter = new CloudStorageSpaceImporter(_configuration, User, statistics, spaceService);
				}
			}
		}

		/// <summary>
		/// This overload does nothing; only the statistics overload builds importers.
		/// </summary>
		public void PreProcess(UserConfiguration userConfiguration)
		{
		}

		/// <summary>
		/// Queues id under its message type, but first flushes the ids already queued when a batch
		/// limit is hit, so the new id either joins the current batch or starts the next one.
		/// </summary>
		public void CheckImport(string id, long messageSize, IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
		{
			lock (SyncRoot)
			{
				CheckException();

				// The returned list is appended to and cleared in place, so it holds the pending
				// ids between calls until a flush empties it.
				var storedIds = GetExportedIds(messageType);

				switch (messageType)
				{
					case MessageType.Document:
						_logger.Trace("Stored Ids: {0}, Size: {1}", storedIds.Count, messageSize);
						// Example: with 10 ids queued, the 11th call sends those 10 to the
						// background thread, clears the list, then adds the 11th as the first id
						// of the next batch.
						if (storedIds.Count >= 10) // Process Documents in a batch here to utilize multi-threading
						{
							_logger.Trace("Maximum documents count in memory reached. Processing {0} documents", storedIds.Count);
							// A copy is passed because storedIds is cleared right after on this
							// thread while the worker still reads its own list.
							ImportDocumentsOnNewThread(statistics, new List<string>(storedIds), MessageType.Document);
							storedIds.Clear();
						}
						break;
					// Drive items are never batched here; they wait until ProcessStoredIds imports
					// them with isFolder set to true.
					case MessageType.DriveItems:
						_logger.Trace("DriveItem Stored Ids: {0}, Size: {1}", storedIds.Count, messageSize);
						break;
					case MessageType.Mail:
						_logger.Trace("Batch Size: {0}, Message Size: {1}", _mailBatchSize, messageSize);
						// The limits are tested only when something is queued, so a first message
						// larger than MAXBATCHSIZE is queued alone instead of flushing an empty
						// batch.
						if (storedIds.Count > 0)
						{
							// Flush when adding this message would pass MAXBATCHSIZE, when
							// MAXBATCHCOUNT ids are queued, or when a non-zero EmailMaxBatchCount
							// is reached; an EmailMaxBatchCount of 0 turns the last test off.
							if ((_mailBatchSize + messageSize > MAXBATCHSIZE)
								|| (storedIds.Count >= MAXBATCHCOUNT)
								|| ((_configuration.EmailMaxBatchCount != 0) && storedIds.Count >= _configuration.EmailMaxBatchCount))
							{
								_logger.Trace("Maximum batch count reached. Processing {0} emails of {1} bytes batch size.", storedIds.Count, _mailBatchSize);
								ImportDocumentsOnNewThread(statistics, new List<string>(storedIds), messageType);
								storedIds.Clear();
								_mailBatchSize = 0;
							}
						}
						// Added after the flush test, so after a flush _mailBatchSize equals just
						// this message's size, matching the single id about to be queued.
						_mailBatchSize += messageSize;
						break;
					case MessageType.DirectMessageSpace:
						_logger.Trace("Direct Message Space Stored Ids: {0}", storedIds.Count);
						// Direct message spaces use the same batch of 10 but are imported
						// synchronously on the caller's thread, inside the lock.
						if (storedIds.Count >= 10)
						{
							_logger.Trace("Maximum Direct Messages count in memory {0} reached. Processing Direct Messages", storedIds.Count);
							if (_cloudStorageSpaceImporter != null)
							{
								_cloudStorageSpaceImporter.Init();
								_cloudStorageSpaceImporter.ProcessDirectMessageSpaces(new List<string>(storedIds), MessageAttachmentSourceStreamGetter, CustomEmojiSourceStreamGetter);
								// The clear sits inside the null check, so without a space
								// importer the ids keep accumulating in this list.
								storedIds.Clear();
							}
						}
						break;
				}

				// Every id is queued here, after any flush above, including message types the
				// switch does not handle.
				storedIds.Add(id);
			}
		}

		public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
		{
			lock (SyncRoot)
			{
				CheckException();

				// JoinImportThread runs before the remaining ids are read, so the last batch
				// thread is dealt with before the final flush starts.
				JoinImportThread(statistics);

				var storedIds = GetExportedIds(messageType);

				switch (messageType)
				{
					case MessageType.Mail:
						if (_cloudStorageMailImporter != null)
						{
							_logger.Trace(">>> Starting Mail Import");
							_cloudStorageMailImporter.Init();
							// Mail left over is imported on this thread rather than on the batch
							// thread, and _mailBatchSize is reset with the list so the next
							// CheckImport starts counting from zero.
							_cloudStorageMailImporter.ProcessMessages(new List<string>(storedIds), SetThreadException);
							CheckException();
							storedIds.Clear();
							_mailBatchSize = 0;
						}
						break;
					case MessageType.Document:
						// Documents and drive items both go through ImportDocuments, which clears
						// storedIds itself; only DriveItems passes isFolder as true.
						ImportDocuments(storedIds, false);
						break;
					case MessageType.DriveItems:
						ImportDocuments(storedIds, true);
						break;
					case MessageType.DirectMessageSpace:
						if (_cloudStorageSpaceImporter != null)
						{
							_logger.Trace(">>> Starting Channel Import");
							_cloudStorageSpaceImporter.Init();
							_cloudStorageSpaceImporter.ProcessDirectMessageSpaces(new List<string>(storedIds), MessageAttachmentSourceStreamGetter, CustomEmojiSourceStreamGetter);
							storedIds.Clear();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Starts one background import for a batch: mail goes to the mail importer and any other
		/// type to the document importer.
		/// </summary>
		private void ImportDocumentsOnNewThread(IUserStatistics statistics, List<string> documentIds, MessageType messageType = MessageType.Document)
		{
			// _importThread is reassigned below, so the earlier batch thread is passed to
			// JoinImportThread before it is overwritten.
			JoinImportThread(statistics);
			CheckException();

			ThreadStart start = null;

			if (messageType == MessageType.Mail)
			{
				if (_cloudStorageMailImporter != null)
				{
					start = () =>
					{
						_logger.Trace(">>> Starting Mail Import");
						_cloudStorageMailImporter.Init();
						// documentIds is already the caller's copy, so the mail importer receives
						// it directly.
						_cloudStorageMailImporter.ProcessMessages(documentIds, SetThreadException);
					};
				}
			}
			else
			{
				if (_cloudStorageDocumentImporter != null)
				{
					start = () =>
					{
						_logger.Trace(">>> Starting Document Import");
						_cloudStorageDocumentImporter.Init();
						// CheckImport sends only Document batches here, so on that path the final
						// flag is false.
						_cloudStorageDocumentImporter.ProcessDocuments(new List<string>(documentIds), SetThreadException, SourceStreamGetter, messageType == MessageType.DriveItems && _configuration.MigrationType == MigrationType.Std);
					};
				}
			}

			// When the matching importer is null, start stays null, no thread runs, and the caller
			// still clears its ids.
			if (start != null)
			{
				_importThread = new Thread(start)
				{
					Name = "Import Batch Of Documents"
				};
				_importThread.Start();
			}
		}

		public void ProcessCalendar(IUserStatistics statistics)
		{
			// Appointments are imported per calendar that the calendar importer returns; with no
			// calendar importer this list stays empty and no appointments are processed.
			var calendarList = new List<InternalCalendar>();

			if (_cloudStorageCalendarMonitor != null)
			{
				_logger.Trace(">>> Starting Calendar Import");
				_cloudStorageCalendarMonitor.Init();
				calendarList = _cloudStorageCalendarMonitor.ProcessCalendar();
			}
			if (_cloudStorageAppointmentMonitor != null)
			{
				_logger.Trace(">>> Starting Appointment Import");
				_cloudStorageAppointmentMonitor.Init();
				foreach (InternalCalendar internalCalendar in calendarList)
				{
					_cloudStorageAppointmentMonitor.ProcessAppointments(internalCalendar);
				}
			}
		}

		/// <summary>
		/// All four importers are initialised before any address book is handled; each book is then
		/// imported, followed by its contacts and its groups, in that order.
		/// </summary>
		public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
		{
			_logger.Trace(">>> Starting Contact Import");
			var addressBookList = new List<InternalAddressBook>();
			if (_cloudStorageAddressBookImporter != null)
			{
				_cloudStorageAddressBookImporter.Init();
				addressBookList = _cloudStorageAddressBookImporter.GetAddressBooks();
			}
			if (_cloudStorageContactMonitor != null)
			{
				_cloudStorageContactMonitor.Init();
			}
			if (_cloudStorageGroupImporter != null)
			{
				_cloudStorageGroupImporter.Init();
			}
			if (_cloudStorageGroupMemberMonitor != null)
			{
				_cloudStorageGroupMemberMonitor.Init();
			}

			// Groups from every address book are gathered here so that group members are processed
			// once, after the loop.
			var groups = new List<InternalGroup>();
			foreach (InternalAddressBook addressBook in addressBookList)
			{
				if (_cloudStorageAddressBookImporter != null)
				{
					_cloudStorageAddressBookImporter.ProcessAddressBook(addressBook);
				}
				if (_cloudStorageContactMonitor != null)
				{
					_cloudStorageContactMonitor.ProcessContacts(addressBook);
				}
				if (_cloudStorageGroupImporter != null)
				{
					var result = _cloudStorageGroupImporter.ProcessGroups(addressBook);
					groups.AddRange(result);
				}
			}
			// Runs once over the groups from all address books; with no address books it receives
			// an empty list.
			if (_cloudStorageGroupMemberMonitor != null)
			{
				_cloudStorageGroupMemberMonitor.ProcessGroupMembers(groups);
			}
		}

		public void ProcessTasks(IUserStatistics statistics)
		{
			if (_cloudStorageTaskImporter != null)
			{
				_logger.Trace(">>> Starting Task Import");
				_cloudStorageTaskImporter.Init();
				_cloudStorageTaskImporter.ProcessTasks();
			}
		}

		public void ProcessNotes(IUserStatistics statistics)
		{
			if (_cloudStorageNotesImporter != null)
			{
				_logger.Trace(">>> Starting Note Import");
				_cloudStorageNotesImporter.Init();
				_cloudStorageNotesImporter.ProcessNotes();
			}
		}

		public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
		{
			_logger.Warn("AmazonImportMonitor.ProcessGroup: Not implemented");
		}

		public void ProcessSites(IUserStatistics statistics)
		{
			_logger.Warn("AmazonImportMonitor.ProcessSites: Not implemented");
		}

		public void ProcessSharePointSite(IUserStatistics statistics)
		{
			_logger.Warn("AmazonImportMonitor.ProcessSharePointSite: Not implemented");
		}

		public void ProcessUserItems(IUserStatistics statistics)
		{
			_logger.Warn("AmazonImportMonitor.ProcessUserItems: Not implemented");
		}

		/// <summary>
		/// Imports a single document right away on the caller's thread, with no batching.
		/// </summary>
		public void ProcessDocument(string id, IUserStatistics statistics, bool isFolder)
		{
			ImportDocuments(new List<string> { id }, isFolder);
		}

		/// <summary>
		/// The importer receives a copy and documentIds itself is then cleared, which empties
		/// storedIds when called from ProcessStoredIds; with no document importer nothing is
		/// imported and the list is left as it is.
		/// </summary>
		private void ImportDocuments(List<string> documentIds, bool isFolder)
		{
			if (_cloudStorageDocumentImporter != null)
			{
				// Logs "Documents" for more than one id and "Document" for zero or one.
				_logger.Debug(">>> Starting {0} Import", documentIds.Count > 1 ? "Documents" : "Document");
				_cloudStorageDocumentImporter.Init();
				// The final flag is true only for folders, meaning DriveItems or an isFolder
				// document, in a Std migration.
				_cloudStorageDocumentImporter.ProcessDocuments(new List<string>(documentIds), SetThreadException, SourceStreamGetter, isFolder && _configuration.MigrationType == MigrationType.Std);
				CheckException();
				documentIds.Clear();
			}
		}

		public void PostProcess(IUserStatistics statistics)
		{
		}

		public void PostExportComplete(IUserStatistics statistics)
		{
		}

		/// <summary>
		/// Only Mail and GoogleChat are looked up, both through the mail importer, with Mail or
		/// DirectMessageSpace as the storage type; other types and a missing mail importer give
		/// false.
		/// </summary>
		public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
		{
			if (type == MessageType.Mail || type == MessageType.GoogleChat)
			{
				var cloudStorageObjectType = type == MessageType.Mail ? StorageObjectType.Mail : StorageObjectType.DirectMessageSpace;

				if (_cloudStorageMailImporter == null)
				{
					return false;
				}

				return _cloudStorageMailImporter.DoesMessageAlreadyExist(id, date, cloudStorageObjectType, sourceId);
				
			}

			return false;
		}

        public string GetUserStableId(UserConfiguration user)
        {
			// Not supported
			return null;
        }

		public IDictionary<string, long> GetApiStats()
		{
			// Not supported
			return null;
		}
		#endregion

		/// <summary>
		/// These explicit interface members forward to members inherited from MonitorBase; the
		/// stream getters set here are the ones passed to the document and space importers.
		/// </summary>
		DisposableStreamGetter IImportMonitor.SourceStreamGetter
		{
			get { return SourceStreamGetter; }
			set { SourceStreamGetter = value; }
		}

		Func<MelveVia.Migrate.Migration.Core.InternalObjects.InternalSpaceMessageAttachment, string, Stream> IImportMonitor.MessageAttachmentSourceStreamGetter
		{
			get { return MessageAttachmentSourceStreamGetter; }
			set { MessageAttachmentSourceStreamGetter = value; }
		}

		Func<MelveVia.Migrate.Migration.Core.InternalObjects.InternalCustomEmoji, string, Stream> IImportMonitor.CustomEmojiSourceStreamGetter
		{
			get { return CustomEmojiSourceStreamGetter; }
			set { CustomEmojiSourceStreamGetter = value; }
		}

		GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash
		{
			get { return GetRefreshedFileHash; }
			set { GetRefreshedFileHash = value; }
		}
		ISharingLinkResolver IImportMonitor.SharingLinkResolver
		{
			get { return SharingLinkResolver; }
			set { SharingLinkResolver = value; }
		}
		UserConfiguration IImportMonitor.User
		{
			get { return User; }
			set { User = value; }
		}

		public System.Collections.Generic.List<DestinationDocumentBySourceId> TryGetDestinationDocumentBySourceId(string sourceId)
		{
			_logger.Error("IImportMonitor.TryGetDestinationDocumentBySourceId: Not implemented");
			return new List<DestinationDocumentBySourceId>();
		}
		#endregion
	}
}
