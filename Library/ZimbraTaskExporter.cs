/*
 * Turns one task item into a task record and decides whether it is kept. Migrate must run before
 * TryReport, because it creates the `_taskMessage` record that TryReport fills. TryReport
 * downloads the item's text, sets the record's calendar name and hands the text to ICalParser. The
 * configured date range then decides the result. The IMigrationStep members pass straight through
 * to the base exporter's id, size, name, processed check and save.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using NLog;

/// <summary>
/// Exports one task: Migrate sets up the task record, TryReport downloads the task's iCalendar
/// text and reads it, keeping tasks due within the configured range.
/// </summary>
internal sealed class ZimbraTaskExporter : ZimbraItemExporterBase, IMigrationStep
{
	private static readonly Logger Logger = LogManager.GetLogger(nameof(ZimbraTaskExporter));

	public ZimbraTaskExporter(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder zimbrafolder, ZimbraRestClient client)
		: base(configuration, item, user, zimbrafolder, client)
	{
	}

	/// <summary>
	/// Stores the message id used by TryReport's log lines and builds the record that the parser
	/// writes into. The record's `UserId` is set both through the constructor and through the
	/// initializer.
	/// </summary>
	public void Migrate(ZimbraService zimbraService, string messageId)
	{
		this._messageId = messageId;
		base.MessageType = MessageType.Task;
		this._taskMessage = new InternalTask(this._configuration, this._userId)
		{
			Id = messageId,
			UserId = this._userId
		};
	}

	public bool TryReport(IUserStatistics userStatistics)
	{
		Logger.Debug("Exporting task {0}", this._messageId);
		// The download runs outside the try, so a download failure leaves this method without the
		// warning below.
		string text = this.DownloadText(null);
		try
		{
			// The folder name is set before parsing, so it is on the record whatever the parser
			// does with it.
			this._taskMessage.CalendarName = this.Folder.Name;
			// A false from ParseICalTodo ends the export with false, and the date filter never
			// runs.
			if (!new ICalParser(this._configuration, this._user, this._taskMessage, this._messageId).ParseICalTodo(text))
			{
				return false;
			}
			return TaskFilter.CheckTaskDateIsInRange(this._configuration, this._taskMessage);
		}
		catch (Exception ex)
		{
			Logger.Warn("Exporting task {0} failed: {1}", this._messageId, ex.Message);
			// A bare `throw` keeps the original stack trace, so the caller still sees the failure
			// after the warning is logged.
			throw;
		}
	}

	bool IMigrationStep.CanHandle(string messageId)
	{
		return base.ItemHasBeenProcessed(messageId);
	}

	bool IMigrationStep.Verify(bool discover, IDbAccess db)
	{
		return base.Save(discover, db);
	}

	string IMigrationStep.GetName()
	{
		return base.GetItemDetails();
	}

	long IMigrationStep.GetOriginalSize()
	{
		return base.OriginalSize;
	}

	string IMigrationStep.GetMessageId()
	{
		return base.MessageId;
	}
}
