using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

// The reading half of the Gmail settings importer: the items GMailUserItemExporter stored for the
// user are read back from their tables and handed to the settings service one by one.
internal sealed partial class GMailUserItemImporter
{
	/// <summary>
	/// Reads every stored item of one kind for the user (statusText holds the import name the
	/// exporter stored them under) and calls the callback with the mailbox address, the item's
	/// extra information and its value. A delegate or nickname that already exists counts as
	/// imported.
	/// </summary>
	private void ImportSingle<T>(Func<T> create, IUserStatistics userStatistics, string userEmailAddress,
		StatusCallback callback, string tableName) where T : InternalValueBase, IBasicInternalItem
	{
		TableEntry[] entries;
		try
		{
			var dbAccess = DbAccessFactory.Create(base.configuration, typeof(T), base.statusText);
			entries = dbAccess.GetEntries(nameof(InternalBase.UserId), base.statusText) ?? Array.Empty<TableEntry>();
		}
		catch (Exception ex)
		{
			oldLogger.Error(ex, "Unable to read {TableName} items for {User}", tableName, base.statusText);
			return;
		}

		foreach (var entry in entries)
		{
			var item = create();
			string value = null;
			try
			{
				item.UserId = base.statusText;
				if (!item.Load(entry.Id))
				{
					continue;
				}

				value = item.Value;
				callback(userEmailAddress, item.ExtraInfo, value);
				ItemResult.SaveOtherImportResult(base.configuration, userStatistics, entry.Id, base.statusText, tableName + ": " + value, null, ItemResult.RESULT_SUCCESS);
			}
			catch (Exception ex) when (AlreadyExists(ex) || NicknameAlreadyExists(ex))
			{
				ItemResult.SaveOtherImportResult(base.configuration, userStatistics, entry.Id, base.statusText, tableName + ": " + value, null, ItemResult.RESULT_SUCCESS_EXISTS);
			}
			catch (Exception ex)
			{
				oldLogger.Error(ex, "Unable to import {TableName} {Value} for {User}", tableName, value, userEmailAddress);
				ProcessSingleImportFailure(userStatistics, entry, tableName, value ?? entry.Id, ex.Message, ItemResult.RESULT_FAILURE);
			}
		}
	}

	/// <summary>
	/// Reads the stored vacation responder of the user and sets it on the mailbox.
	/// </summary>
	private void ImportOutOfOffice(IUserStatistics userStatistics, string userEmailAddress, string tableName)
	{
		TableEntry[] entries;
		try
		{
			var dbAccess = DbAccessFactory.Create(base.configuration, typeof(InternalOutOfOffice), base.statusText);
			entries = dbAccess.GetEntries(nameof(InternalBase.UserId), base.statusText) ?? Array.Empty<TableEntry>();
		}
		catch (Exception ex)
		{
			oldLogger.Error(ex, "Unable to read {TableName} items for {User}", tableName, base.statusText);
			return;
		}

		foreach (var entry in entries)
		{
			try
			{
				var outOfOffice = new InternalOutOfOffice(base.configuration) { UserId = base.statusText };
				if (!outOfOffice.Load(entry.Id))
				{
					continue;
				}

				_gMailSettingsService.UpdateOutOfOffice(userEmailAddress, outOfOffice);
				ItemResult.SaveOtherImportResult(base.configuration, userStatistics, entry.Id, base.statusText, tableName, null, ItemResult.RESULT_SUCCESS);
			}
			catch (Exception ex)
			{
				oldLogger.Error(ex, "Unable to import {TableName} for {User}", tableName, userEmailAddress);
				ProcessSingleImportFailure(userStatistics, entry, tableName, entry.Id, ex.Message, ItemResult.RESULT_FAILURE);
			}
		}
	}
}
