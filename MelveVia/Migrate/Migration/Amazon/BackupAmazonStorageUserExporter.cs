/*
 * Supplies the base backup flow with one AmazonCloudStorageService of type None, created lazily
 * and reused on every later request.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Backup;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using ObbeNo.Localization;

namespace MelveVia.Migrate.Migration.Amazon {
	/// <summary>
	/// Backs up an Amazon Storage account.
	/// </summary>
	public sealed class BackupAmazonStorageUserExporter : Backup.BackupUserExporter {
		private readonly object _lock = new object();
		private ICloudStorageService _cloudStorageService;

		static BackupAmazonStorageUserExporter() {
			_logger = NLog.LogManager.GetLogger(LocalizationSupport.S103);
		}

		public BackupAmazonStorageUserExporter(Configuration configuration,
			IBackupDependencyFactory backupDependencyFactory) : base(configuration, backupDependencyFactory) {
		}

		protected override ICloudStorageService GetCloudStorageServiceForExport(Configuration configuration,
			UserConfiguration userConfiguration) {
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));

			// Double-checked locking. The outer test skips the lock once the field is set, and the
			// inner test stops two threads from both creating a service. The field is assigned
			// only after Init, and the configuration from the first call is kept for all later
			// ones.
			if (_cloudStorageService == null) {
				lock (_lock) {
					if (_cloudStorageService == null) {
						var cloudStorageService =
							new AmazonCloudStorageService(configuration, true, userConfiguration, StorageObjectType.None);
						cloudStorageService.Init();
						_cloudStorageService = cloudStorageService;
					}
				}
			}

			return _cloudStorageService;
		}
	}
}
