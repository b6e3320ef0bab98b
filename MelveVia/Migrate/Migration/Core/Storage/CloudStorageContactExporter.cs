/*
 * Exports contacts from cloud storage metadata objects. ProcessContacts clears the set of exported
 * ids and lists the objects under each metadata prefix. Each batch it finds goes to
 * ExportContactFromMetadataObjects, which handles the objects on several threads at once. Each
 * worker loads the contact from its metadata and skips objects with no metadata, no id or an id
 * already exported. It then saves the contact through a new item exporter. When a stop is
 * requested, workers throw, which ends the listing and reaches the caller.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage;

public class CloudStorageContactExporter : CloudStorageExporter
{
	private static readonly Logger _logger = LogManager.GetLogger("CloudStorageContactExporter");

	public CloudStorageContactExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
		: base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Contacts)
	{
	}

	public void ProcessContacts()
	{
		_userStatistics.UpdateStatus("Processing contacts", MigrationState.InProgress);
		_logger.Info("ProcessContacts: Exporting contacts");
		// The set is recreated on each run, so ids from an earlier call do not suppress exports;
		// workers reach it only under _exportedIdsLock.
		_exportedIds = new HybridSet<string>(true);
		try
		{
			// Each prefix is listed in turn, and every batch of objects found is passed to the
			// export callback.
			foreach (var prefix in _storageService.BuildMetadataListPrefixes(this._exportUserId, _exportDomainName, _objectType))
			{
				_storageService.ListObjects(prefix, ExportContactFromMetadataObjects, true);
			}
		}
		catch (Exception ex)
		{
			// After a stop request, the exception thrown by the workers is expected, so it is not
			// logged as an error; it is rethrown in both cases.
			if (!Controller.Stop)
			{
				_logger.Error(ex, "ProcessContacts: Error occurred when processing contacts");
			}
			throw;
		}
	}

	/// <summary>
	/// Export found objects in parallel, check _configuration.BackupExportThreadCount value for task count
	/// </summary>
	/// <param name="contactCloudObjects"></param>
	private void ExportContactFromMetadataObjects(List<InternalCloudStorageObject> contactCloudObjects)
	{
		var options = new ParallelOptions
		{
			MaxDegreeOfParallelism = _configuration.BackupExportThreadCount
		};
		// An exception from any worker ends the loop and reaches the listing call wrapped in an
		// AggregateException.
		Parallel.ForEach(contactCloudObjects, options, ExportContactFromMetadataObject);
	}

	private void ExportContactFromMetadataObject(InternalCloudStorageObject cloudObject)
	{
		// Throwing instead of returning ends the whole parallel batch and the listing, not just
		// this object.
		if (Controller.Stop)
		{
			throw new Exception("Migration process is stopped.");
		}

		var c = GetObjectFromMetadata<InternalContact>(cloudObject.Id);

		//Contact object would be null if Json object is missing. This would be a problem on the structure, because without Json
		//metadata Contact could not be really processed
		if (c == null)
		{
			_logger.Warn("ExportContactFromMetadataObject: Unable to export contact from cloud metadata. (Object {ObjectUrl} was missing)", cloudObject.Url);
			return;
		}

		if (string.IsNullOrEmpty(c.Id))
		{
			_logger.Warn("ExportContactFromMetadataObject: Contact id not found from the valid cloud object");
			return;
		}

		// Checking and adding in one locked step means only the first worker to add an id exports
		// it; when Add returns false the contact is skipped.
		lock (_exportedIdsLock)
		{
			if (!_exportedIds.Add(c.Id))
			{
				return;
			}
		}

		// One exporter is created for each contact and disposed right after the save.
		using (var itemExporter = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, c.Id,
			       MessageType.Contact))
		{
			itemExporter.SaveContact(c);
		}
	}
}
