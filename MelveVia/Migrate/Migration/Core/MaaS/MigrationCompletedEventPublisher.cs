/*
 * Publishes completion events, for single migrated items and for whole migrations, through
 * IMetadataPublisher. Each publish runs inside one shared retry executor. MigrationItemCompleted
 * wraps the item into ItemMetadata and hands it to PublishMetadataItem. MigrationCompleted fetches
 * job attributes and optional statistics before publishing. Exceptions are logged and rethrown
 * inside each attempt so the executor sees them; if an item publish still fails, the publisher is
 * reinitialised and the error goes back to the caller.
 */
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using NLog;
using MelveVia.Migrate.Common;
using System;

namespace MelveVia.Migrate.Migration.Core.MaaS
{
	public class MigrationCompletedEventPublisher : IMigrationCompletedEventPublisher
	{
		public MigrationCompletedEventPublisher(IMetadataPublisher metadataPublisher, IMetadataHelper metadataHelper)
		{
			MetadataPublisher = metadataPublisher ?? throw new ArgumentNullException(nameof(metadataPublisher));
			MetadataHelper = metadataHelper ?? throw new ArgumentNullException(nameof(metadataHelper));
		}

		private readonly IMetadataPublisher MetadataPublisher;
		private readonly IMetadataHelper MetadataHelper;

		private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationCompletedEventPublisher));

		/// <summary>
		/// One executor instance serves both publish paths, and each call is labelled with the item
		/// or migration Id.
		/// </summary>
		private readonly RetryExecuterBase RetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 2500, 10000));

		public void MigrationItemCompleted(Configuration configuration, string userId, object item, string importedId, MessageType messageType, UserType sourceUserType)
		{
			try
			{
				// The metadata object, including its Created timestamp, is built once outside the
				// retry, so every attempt republishes the same values.
				PublishMetadataItem(new Models.ItemMetadata
				{
					Domain = configuration.ExportDomain,
					BucketName = configuration.ImportBucket,
					UserId = userId,
					SourceUserType = sourceUserType,
					Data = item,
					Id = importedId,
					Storage = GetStorageType(configuration).ToString(),
					Type = messageType.ToString()
				});
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error raised while trying to publish item completed event to MaaS!");
				MetadataPublisher.Reinit();

				throw;
			}
		}

		/// <summary>
		/// Only Azure and Amazon imports get their own storage type; any other import platform,
		/// such as GoogleApps or Office365, reports Google.
		/// </summary>
		private StorageTypes GetStorageType(Configuration c)
		{
			switch (c.MigrationPlatformImport)
			{
				case MigrationPlatformImport.AzureStorage:
					return StorageTypes.Azure;
				case MigrationPlatformImport.AmazonStorage:
					return StorageTypes.Amazon;
				default:
					return StorageTypes.Google;
			}
		}

		public void MigrationCompleted(string domain, IMigrationCompletedMetadata migrationMetadata, MigrationCompletedTrackingMetadata trackingData = null, string defaultPublisher = null)
		{
			RetryExecuter.Execute(() =>
			{
				try
				{
					// Job attributes are fetched again on every attempt and waited on
					// synchronously. JobType is copied into migrationMetadata, and the job itself
					// is also passed to the publisher.
					var job = TaskHelper.ExecuteSyncTask<JobCompletedMetadata>(() =>
						MetadataHelper.GetMetadataAttributesAsync(migrationMetadata.Id, trackingData, defaultPublisher));

					migrationMetadata.JobType = job.JobType;

					// Details are only pulled when a domain is given.
					if (!string.IsNullOrEmpty(domain))
					{
						migrationMetadata.Details = TaskHelper.ExecuteSyncTask<MetadataStatisticsDetails>(() =>
							MetadataHelper.GetStatisticsDetailsAsync(domain, migrationMetadata.Id));
					}
					else
					{
						Logger.Warn("Migration details cannot be pulled from 'migration-portal.example' on purpose. (if this occurs on production environment please contact support)");
					}

					TaskHelper.ExecuteSyncTask(() =>
						MetadataPublisher.PublishMigrationCompletedAsync(migrationMetadata, job));
				}
				catch (Exception e)
				{
					Logger.Warn("Error raised while trying to publish migration completed event to MaaS! {0}", e.Message);
					throw;
				}
			}, "MigrationCompleted_" + migrationMetadata.Id);
		}

		private void PublishMetadataItem(IItemMetadata metadata)
		{
			RetryExecuter.Execute(() =>
			{
				try
				{
					// collecting common metadata attributes
					var attributes = MetadataHelper.GetMetadataAttributes();

					TaskHelper.ExecuteSyncTask(() =>
						MetadataPublisher.PublishMigrationItemCompletedAsync(metadata, attributes));
				}
				catch (Exception e)
				{
					Logger.Warn("Error raised while trying to publish metadata item completed event to MaaS! {0}", e.Message);
					throw;
				}
			}, "PublishMetadataItem_" + metadata.Id);
		}
	}
}
