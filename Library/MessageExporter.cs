/*
 * Exports one Exchange item for a user into the migration's internal message form and records task
 * follow-up flags. ExportWithRetry maps an appointment to the mail message through
 * ExchangeItemMapper, hands it to the base class's post-processing, and retries on failure.
 * ApplyTaskFlags copies a message's flag state onto the exported email. For Exchange imports with
 * task processing on, SaveTaskToGlobalTaskHistory also stores the flagged message as a separate
 * task unless history or the task store already has it, and updates item results and the task
 * counters in stats.
 */
using System;
using NLog;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;

internal sealed partial class MessageExporter : ItemExporterBase, IDisposable
{
	private readonly ExchangeFolder _folder;
	private readonly ExchangeCategoryManager _categoryManager;
	internal MessageExporter(Configuration configuration, UserConfiguration user, string messageId, ExchangeFolder folder, DateTime startTime, ExchangeCategoryManager categoryManager)
		: base(configuration, user.ImportName)
	{
		this._messageId = messageId;
		this._messageType = MessageType.Email;
		this._categoryManager = categoryManager;
		this._user = user;
		this._userId = this._user.ImportName;
		this._folder = folder;
		this._startTime = startTime;
	}
	static readonly Logger logger = LogManager.GetLogger((-1371965579 ^ 3510692) + 206620784 + "");
	public void Dispose()
	{
		base.Dispose();
	}
	/// <summary>
	/// Recurses on failure, adding one to retryCount each time. Starting from 0, the attempts run
	/// with counts 0 through 3, so there are up to four tries before the last exception is
	/// rethrown.
	/// </summary>
	public bool ExportWithRetry(
		Independentsoft.Exchange.Appointment oAppoint,
		ExchangeService oExchange,
		IUserStatistics stats,
		int retryCount)
	{
		try
		{

			logger.Debug("Migrate Start messageId= {0}", _messageId);

			this._emailMessage = ExchangeItemMapper.CreateMailMessageFromAppointment(
				this._configuration,
				oAppoint,
				this._folder,
				oExchange,
				_messageId,
				_userId
			);


			base.PostProcessMessage(stats, _user, false);
			return true;
		}
		catch (Exception ex)
		{
			// A MessageTooLargeException is rethrown at once because a retry would fail the same
			// way; the bare throw keeps the original stack trace.
			if (ex is MessageTooLargeException || retryCount > 2)
			{
				// not recoverable
				logger.Warn("Non-recoverable dump of ItemId={0}: {1}", _messageId, ex.Message);
				throw;
			}

			logger.Warn("Recoverable dump of ItemId={0}: {1}", _messageId, ex.Message);
			return this.ExportWithRetry(oAppoint, oExchange, stats, retryCount + 1);
		}
	}
	/// <summary>
	/// IsTask and the flag status are set whether or not the task copy is saved.
	/// </summary>
	private void ApplyTaskFlags(Independentsoft.Exchange.Message oMyMsg, IUserStatistics stats)
	{
		if (_user.ProcessTasks)
		{
			if (_configuration.MigrationPlatformImport.Equals(MigrationPlatformImport.Exchange))
			{
				SaveTaskToGlobalTaskHistory(oMyMsg, stats);
			}
		}

		this._emailMessage.IsTask = true;
		this._emailMessage.MailFlagStatus = EnumExtensions.ConvertEnum<MailFlagStatus>(oMyMsg.FlagStatus);

		// A completed flag carries only its completion time; any other status copies the due and
		// start dates instead.
		if (oMyMsg.FlagStatus.Equals(Independentsoft.Exchange.FlagStatus.Complete))
		{
			this._emailMessage.FlagCompleteTime = oMyMsg.FlagCompleteTime;
		}
		else
		{
			this._emailMessage.FlagDueTime = oMyMsg.DueDate;
			this._emailMessage.FlagStartTime = oMyMsg.StartDate;
		}

	}
	private void SaveTaskToGlobalTaskHistory(Independentsoft.Exchange.Message oMyMsg, IUserStatistics stats)
	{
		InternalTask task;
		string taskMessageId = TaskConverter.FormatItemId(oMyMsg.ItemId, _userId);
		logger.Debug("Add task to history: {0}", taskMessageId);
		// The null check comes after the debug log, so a null ID is still logged once.
		if (taskMessageId == null)
		{
			logger.Warn("Cannot get Id for the task because the MessageId is NULL");
			return;
		}

		// An item already in migration history is recorded as already migrated and counted through
		// ItemResult, not as a new task export.
		if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, taskMessageId))
		{
			logger.Debug("The task has been already migrated. we do not have to back it up again. MessageID : {0}", taskMessageId);
			ItemResult.SaveAlreadyMigratedResult(_configuration, stats, taskMessageId, _userId, MessageType.Task, true, true, "The task has been already migrated");
			return;
		}

		ItemResultExport itemResult = new ItemResultExport(_configuration, _userId);
		itemResult.Id = taskMessageId;
		itemResult.UserId = _userId;
		itemResult.DetailedType = MessageType.Task.ToString();
		// Stays true on the already-exists path, so that case is also saved as a result and
		// counted as a success.
		bool resultSaved = true;
		try
		{
			if (!this.TaskExists(taskMessageId, _userId))
			{
				task = new InternalTask(_configuration, _userId);
				task.Id = taskMessageId;
				task.Title = oMyMsg.Subject ?? "";
				if (!string.IsNullOrEmpty(oMyMsg.BodyPlainText))
				{
					task.TextContent = oMyMsg.BodyPlainText;
				}
				if (!string.IsNullOrEmpty(oMyMsg.BodyHtmlText))
				{
					task.HtmlContent = oMyMsg.BodyHtmlText;
				}
				if (oMyMsg.FlagStatus.Equals(Independentsoft.Exchange.FlagStatus.Complete))
				{
					// A completed flag with no completion time leaves Completed false and Status
					// unset.
					if (!oMyMsg.FlagCompleteTime.Equals(DateTime.MinValue))
					{
						task.CompletedDate = oMyMsg.FlagCompleteTime;
						task.Completed = true;
						task.Status = MelveVia.Migrate.Migration.Core.TaskStatus.Completed;
					}
				}
				else
				{
					task.Status = MelveVia.Migrate.Migration.Core.TaskStatus.Open;
					if (!oMyMsg.DueDate.Equals(DateTime.MinValue))
					{
						task.EndDate = oMyMsg.DueDate;
					}
					if (!oMyMsg.StartDate.Equals(DateTime.MinValue))
					{
						task.StartDate = oMyMsg.StartDate;
					}
				}

				// A task whose end date is out of range returns here without saving the task or
				// its item result and without touching stats.
				if (!TaskFilter.CheckTaskDateIsInRange(_configuration, task.EndDate, taskMessageId)) return;

				itemResult.Details = String.Format("Task Subject: {0}", task.Title);
				resultSaved = task.Save();
			}
			else
			{
				itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
				itemResult.Reason = "Task Exists File";
			}
			// A false return from task.Save skips both the item result and the success count.
			if (resultSaved)
			{
				itemResult.Save(true);
				stats.TaskExportSuccess++;
			}
		}
		catch (Exception ex)
		{
			// Any failure in this block, including from itemResult.Save, is counted and recorded
			// as RESULT_FAILURE rather than being rethrown.
			stats.TaskExportFailure++;
			itemResult.Code = ItemResult.RESULT_FAILURE;
			itemResult.Reason = ex.Message;
			itemResult.Save(true);
			logger.Warn(ex, "Export {0}", taskMessageId);
		}

	}
	/// <summary>
	/// Builds a throwaway InternalTask only to ask the task store whether this ID is already there.
	/// </summary>
	private bool TaskExists(string taskFileName, string userId)
	{
		InternalTask task = new InternalTask(_configuration, userId);
		task.Id = taskFileName;
		return (task.Exists());
	}


}
