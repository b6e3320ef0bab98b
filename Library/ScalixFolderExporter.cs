/*
 * Exports the items of one mailbox folder from the source server, reading it in pages of ten items
 * through authenticated GET requests and turning each item's XML fragment into an exporter object.
 * The public Export methods first check the folder's kind and then run a page loop: fetch a page,
 * split it into item elements with GetItemElements, initialise an exporter per item, skip
 * duplicates and items already in migration history, then validate, save and record an ItemResult
 * while updating user statistics. The itemsProcessed set passed in by the caller is shared state,
 * so an item is exported once among all exporters using that set. Setting Controller.Stop ends a
 * contact or item export with an exception at the next item.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Scalix;
using NLog;

internal sealed class ScalixFolderExporter
{
	private MailboxInfo currentFolder;

	private UserConfiguration user;

	/// <summary>
	/// Message ids already handled; this is the same set object the caller passed in, so ids added
	/// here are visible to every exporter sharing it.
	/// </summary>
	private HybridSet<string> itemsProcessed;

	private string userId;

	private WebRequestHelper webRequestHelper;

	private IImportMonitor importMonitor;

	private Configuration configuration;

	/// <summary>
	/// Resolved once from the DI provider; tells whether a message id already has a recorded
	/// migration result for this user.
	/// </summary>
	private readonly IMigrationHistoryWorkerManager historyManager;

	private static Logger logger;

	static ScalixFolderExporter()
	{
		logger = LogManager.GetLogger(StringTable.GetString(1591311760));
	}

	public ScalixFolderExporter(Configuration configuration, MailboxInfo currentFolder, UserConfiguration user, ref HybridSet<string> itemsProcessed, IImportMonitor importMonitor)
	{
		this.configuration = configuration;
		this.currentFolder = currentFolder;
		this.user = user;
		this.itemsProcessed = itemsProcessed;
		// The import name is the user id under which every result and history lookup in this class
		// is recorded.
		userId = user.ImportName;
		webRequestHelper = new WebRequestHelper(configuration);
		this.importMonitor = importMonitor;
		historyManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
	}

	public void ExportMailFolder(IUserStatistics userStats)
	{
		// Only inbox, personal-mail and sent-items folders are exported here; other kinds, deleted
		// items included, are logged and skipped without touching statistics.
		if (currentFolder.GetFolderType() != CalendarKind.InboxMail && currentFolder.GetFolderType() != CalendarKind.PersonalMail && currentFolder.GetFolderType() != CalendarKind.SentItems)
		{
			logger.Debug(StringTable.GetString(1591311863));
		}
		else
		{
			ExportItems(userStats);
		}
	}

	public void ExportCalendarFolder(IUserStatistics userStats)
	{
		if (currentFolder.GetFolderType() != CalendarKind.Calendar && currentFolder.GetFolderType() != CalendarKind.CalendarMain)
		{
			logger.Debug(StringTable.GetString(1591311670));
			return;
		}
		// The calendar itself is saved before its events go through the shared page loop.
		new MelveVia.Migrate.Migration.Scalix.CalendarImporter(configuration, currentFolder, userId).SaveCalendar();
		ExportItems(userStats);
	}

	/// <summary>
	/// Returns the outer XML of each element whose name matches the item tag, in document order, or
	/// an empty list when none match. ReadOuterXml moves the reader past the element it returns, so
	/// the inner loop keeps collecting adjacent matching siblings and exits as soon as the reader
	/// lands on any other node.
	/// </summary>
	private List<string> GetItemElements(string responseXML)
	{
		List<string> list = new List<string>();
		XmlReader xmlReader = StringUtil.GetReader(responseXML);
		xmlReader.MoveToContent();
		while (xmlReader.Read())
		{
			if (xmlReader.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			while (xmlReader.Name.Equals(StringTable.GetString(1591308640)))
			{
				list.Add(xmlReader.ReadOuterXml());
			}
		}
		return list;
	}

	public void ExportTasks(IUserStatistics userStats)
	{
		if (currentFolder.GetFolderType() != CalendarKind.Tasks)
		{
			logger.Debug(StringTable.GetString(1591311730));
			return;
		}
		// Pages cover ten items each, starting at 1: for an item count of 25 the requested ranges
		// are 1-10, 11-20 and 21-30, and a count of 0 makes no request.
		for (int pageStart = 1; pageStart < currentFolder.GetItemCount() + 1; pageStart += 10)
		{
			string pageUrl = currentFolder.GetUserName() + StringTable.GetString(1591311540) + pageStart.ToString() + StringTable.GetString(1591311533) + (pageStart + 9).ToString();
			logger.Debug<string>(StringTable.GetString(1591311505), pageUrl);
			List<string> list = null;
			string tempResult;
			try
			{
				tempResult = webRequestHelper.MakeGetRequest(pageUrl, StringTable.GetString(1591312159), ScalixUserExporter.BuildApiUsername(configuration, user), configuration.ScalixPassword, true, 0);
				list = GetItemElements(tempResult);
				logger.Debug<List<string>>(list);
			}
			catch (Exception ex)
			{
				// A page that fails to download or parse is recorded as a folder-level failure
				// against its page URL.
				ItemResult.RecordItemExportFailure(configuration, pageUrl, userId, MessageType.Folder, ex.Message, userStats);
				logger.Warn<string, string>(StringTable.GetString(1591311580), pageUrl, ex.Message);
			}
		}
	}

	public void ExportContacts(IUserStatistics userStats, bool isContact)
	{
		// Assigned from each successful page; a failed page continues before the foreach, so an
		// earlier page's list is never iterated again.
		List<string> list = default(List<string>);
		for (int i = 1; i < currentFolder.GetItemCount() + 1; i += 10)
		{
			string pageUrl = currentFolder.GetUserName() + StringTable.GetString(1591311540) + i + StringTable.GetString(1591311533) + (i + 9);
			logger.Debug<string>(StringTable.GetString(1591311505), pageUrl);
			try
			{
				string tempResult = webRequestHelper.MakeGetRequest(pageUrl, StringTable.GetString(1591312159), ScalixUserExporter.BuildApiUsername(configuration, user), configuration.ScalixPassword, true, 0);
				list = GetItemElements(tempResult);
			}
			catch (Exception ex)
			{
				ItemResult.RecordItemExportFailure(configuration, pageUrl, userId, MessageType.Folder, ex.Message, userStats);
				logger.Warn<string, string>(StringTable.GetString(1591311580), pageUrl, ex.Message);
				continue;
			}
			foreach (string item in list)
			{
				// The exception thrown on stop is outside the per-item try blocks, so it ends the
				// whole export rather than just this item.
				MemoryUtils.FlushMemory();
				if (Controller.Stop)
				{
					throw new Exception(StringTable.GetString(1591308584));
				}
				ScalixUserExporter2 contactExporter = new ScalixUserExporter2(configuration, item, user, webRequestHelper);
				try
				{
					// An item that fails to initialise is logged and skipped with no result record
					// and no failure count.
					contactExporter.InitializeMessageType();
				}
				catch (Exception ex)
				{
					logger.Error<string>(StringTable.GetString(1591311478), ex.Message);
					continue;
				}
				if (contactExporter.MessageType == MessageType.Unknown)
				{
					logger.Debug(StringTable.GetString(1591311273));
				}
				else if ((isContact && contactExporter.MessageType != MessageType.Group) || (!isContact && contactExporter.MessageType != MessageType.Contact))
				{
					// Reached for non-group items when isContact is true and non-contact items
					// when it is false; past the history check, only a contact with isContact or a
					// group without it, and only with ProcessContacts on, records anything.
					ItemResultExport itemResult = new ItemResultExport(configuration, userId);
					try
					{
						if (contactExporter.MessageId == null)
						{
							continue;
						}
						string messageId = contactExporter.MessageId;
						// Add returns false for an id already in the shared set, so duplicates are
						// skipped; the id is marked before the history check, so already-migrated
						// items are marked too.
						if (!itemsProcessed.Add(messageId))
						{
							continue;
						}
						if (historyManager.HadHistoryResult(configuration, userId, messageId))
						{
							logger.Debug<string>(StringTable.GetString(1591311345), messageId);
							ItemResult.SaveAlreadyMigratedResult(configuration, userStats, messageId, userId, contactExporter.MessageType, true, true, StringTable.GetString(1591311162));
						}
						else
						{
							itemResult.Id = messageId;
							itemResult.UserId = userId;
							if (contactExporter.MessageType == MessageType.Contact)
							{
								itemResult.DetailedType = MessageType.Contact.ToString();
							}
							else if (contactExporter.MessageType == MessageType.Group)
							{
								itemResult.DetailedType = MessageType.Group.ToString();
							}
							bool saveResult = true;
							if (contactExporter.MessageType == MessageType.Contact && user.ProcessContacts && isContact)
							{
								// An item already processed for this user is recorded as
								// success-exists without exporting again; if ExportContacts
								// returns false, saveResult stays false and neither the result nor
								// the success count is written.
								if (!contactExporter.ItemHasBeenProcessed(userId))
								{
									if (contactExporter.ExportContacts())
									{
										itemResult.Details = string.Format(StringTable.GetString(1591311125), contactExporter.Contact.DisplayName);
										contactExporter.Save(true);
									}
									else
									{
										saveResult = false;
									}
								}
								else
								{
									itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
									itemResult.Reason = StringTable.GetString(1591311106);
								}
								if (saveResult)
								{
									itemResult.Save(true);
									userStats.ContactExportSuccess++;
								}
							}
							else if (contactExporter.MessageType == MessageType.Group && user.ProcessContacts && !isContact)
							{
								if (!contactExporter.ItemHasBeenProcessed(userId))
								{
									if (contactExporter.ExportGroups())
									{
										itemResult.Details = string.Format(StringTable.GetString(1591311125), contactExporter.Group.Name);
										contactExporter.Save(true);
									}
									else
									{
										saveResult = false;
									}
								}
								else
								{
									itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
									itemResult.Reason = StringTable.GetString(1591311207);
								}
								if (saveResult)
								{
									itemResult.Save(true);
									userStats.GroupExportSuccess++;
								}
							}
						}
					}
					catch (ImportThreadException)
					{
						// Import-thread failures are rethrown so they abort the export instead of
						// being counted as an item failure.
						throw;
					}
					catch (Exception ex)
					{
						// Any other exception counts as a contact or group failure by type and is
						// saved as a failure result carrying the exception message.
						if (contactExporter.MessageType == MessageType.Contact)
						{
							userStats.ContactExportFailure++;
						}
						else if (contactExporter.MessageType == MessageType.Group)
						{
							userStats.GroupExportFailure++;
						}
						itemResult.Code = ItemResult.RESULT_FAILURE;
						itemResult.Reason = ex.Message;
						itemResult.Save(true);
						logger.Warn(ex, StringTable.GetString(1591311194), contactExporter.MessageId);
					}
				}
			}
		}
	}

	/// <summary>
	/// Page loop for mail and calendar folders; each item is given the folder's source id and kind,
	/// which later decide its calendar name, mail flags and folder name.
	/// </summary>
	private void ExportItems(IUserStatistics userStats)
	{
		for (int pageStart = 1; pageStart < currentFolder.GetItemCount() + 1; pageStart += 10)
		{
			string pageUrl = currentFolder.GetUserName() + StringTable.GetString(1591311540) + pageStart + StringTable.GetString(1591311533) + (pageStart + 9);
			// Memory is checked before every page and again before every item.
			MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, logger, pageUrl);
			logger.Debug<string>(StringTable.GetString(1591311505), pageUrl);
			string pageXml = null;
			List<string> list;
			try
			{
				pageXml = webRequestHelper.MakeGetRequest(pageUrl, StringTable.GetString(1591312159), ScalixUserExporter.BuildApiUsername(configuration, user), configuration.ScalixPassword, true, 0);
				if (configuration.TraceScalixFolderRequests)
				{
					logger.Debug<string>(StringTable.GetString(1591311077), pageXml);
				}
				list = GetItemElements(pageXml);
			}
			catch (Exception ex)
			{
				ItemResult.RecordItemExportFailure(configuration, pageUrl, userId, MessageType.Folder, ex.Message, userStats);
				logger.Warn<string, string>(StringTable.GetString(1591311053), pageUrl, ex.Message);
				continue;
			}
			foreach (string item in list)
			{
				MemoryUtils.FlushMemory();
				if (Controller.Stop)
				{
					throw new Exception(StringTable.GetString(1591308584));
				}
				ScalixMessageExporter2 messageExporter = new ScalixMessageExporter2(configuration, item, user, currentFolder.GetSourceId(), currentFolder.GetFolderType(), webRequestHelper);
				try
				{
					messageExporter.InitializeMessage();
				}
				catch (Exception ex)
				{
					logger.Error<string>(StringTable.GetString(1591311478), ex.Message);
					continue;
				}
				// Items of unknown type are skipped with no result record.
				if (messageExporter.MessageType == MessageType.Unknown)
				{
					logger.Debug(StringTable.GetString(1591310968));
					continue;
				}
				string messageId = messageExporter.MessageId;
				MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, logger, messageId);
				ItemResultExport itemResultExport = new ItemResultExport(configuration, userId);
				try
				{
					if (messageExporter.MessageId == null)
					{
						continue;
					}
					if (!itemsProcessed.Add(messageId))
					{
						continue;
					}
					if (historyManager.HadHistoryResult(configuration, userId, messageId))
					{
						logger.Debug<string>(StringTable.GetString(1591311345), messageId);
						ItemResult.SaveAlreadyMigratedResult(configuration, userStats, messageId, userId, messageExporter.MessageType, true, true, StringTable.GetString(1591311162));
						continue;
					}
					itemResultExport.Id = messageId;
					itemResultExport.UserId = userId;
					if (messageExporter.MessageType == MessageType.Email)
					{
						itemResultExport.DetailedType = MessageType.Email.ToString();
					}
					else if (messageExporter.MessageType == MessageType.Appointment)
					{
						itemResultExport.DetailedType = MessageType.Appointment.ToString();
					}
					bool saveResult = true;
					// Email is handled only when the user has mail processing on; an email with it
					// off falls through both branches and nothing is recorded.
					if (messageExporter.MessageType == MessageType.Email && user.ProcessMail)
					{
						if (!messageExporter.ItemHasBeenProcessed(userId))
						{
							if (messageExporter.ValidateEmail(userStats))
							{
								if (messageExporter.EmailMessage != null)
								{
									itemResultExport.Details = string.Format(StringTable.GetString(1591310927), messageExporter.EmailMessage.EmailDate, messageExporter.EmailMessage.Subject);
								}
								// A false return from ValidateEmail or Save leaves saveResult
								// false, so no result or success count is written and the import
								// monitor is not called.
								if (!messageExporter.Save(true))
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
							itemResultExport.Code = ItemResult.RESULT_SUCCESS_EXISTS;
							itemResultExport.Reason = StringTable.GetString(1591310753);
						}
						if (saveResult)
						{
							itemResultExport.Save(true);
							userStats.EmailExportSuccess++;
							// The import monitor is optional and receives the id and original size
							// of each email whose result was saved.
							if (importMonitor != null)
							{
								importMonitor.CheckImport(messageId, messageExporter.OriginalSize, userStats, MessageType.Email);
							}
						}
						continue;
					}
					if (messageExporter.MessageType == MessageType.Appointment && user.ProcessCalendar)
					{
						if (!messageExporter.ItemHasBeenProcessed(userId))
						{
							if (messageExporter.ValidateAppointment())
							{
								if (messageExporter.AppointmentMessage != null)
								{
									itemResultExport.Details = string.Format(StringTable.GetString(1591310927), messageExporter.AppointmentMessage.StartDate, messageExporter.AppointmentMessage.Title);
								}
								// Here the return of Save is not used, so only a failed
								// ValidateAppointment keeps the result from being saved.
								messageExporter.Save(true);
							}
							else
							{
								saveResult = false;
							}
						}
						else
						{
							itemResultExport.Code = ItemResult.RESULT_SUCCESS_EXISTS;
							itemResultExport.Reason = StringTable.GetString(1591310724);
						}
						if (saveResult)
						{
							itemResultExport.Save(true);
							userStats.AppointmentExportSuccess++;
						}
						continue;
					}
				}
				catch (ImportThreadException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (messageExporter.MessageType == MessageType.Email)
					{
						userStats.EmailExportFailure++;
					}
					else if (messageExporter.MessageType == MessageType.Appointment)
					{
						userStats.AppointmentExportFailure++;
					}
					// Other exceptions raise the email or appointment failure count and are saved
					// through SaveItemError; items of any other type get no count.
					ItemExporterBase.SaveItemError(itemResultExport, messageId, messageExporter.MessageType, ex);
				}
			}
		}
	}
}
