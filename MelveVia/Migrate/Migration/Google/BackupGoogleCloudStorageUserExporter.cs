/*
 * Backup exporter for Google Cloud Storage. It creates one export storage service on the first
 * request and returns that same service on every later call. The static constructor only sets the
 * _logger name that the base class uses.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;
using MelveVia.Migrate.Migration.Google;

namespace MelveVia.Migrate.Migration.Google;

public sealed class BackupGoogleCloudStorageUserExporter : MelveVia.Migrate.Migration.Backup.BackupUserExporter
{
    private readonly object lock1 = new();
    private MelveVia.Migrate.Migration.Core.Storage.ICloudStorageService _exportCloudStorageService;

    static BackupGoogleCloudStorageUserExporter()
    {
        _logger = LogManager.GetLogger("BackupGoogleCloudStorageUserExporter");
    }

    public BackupGoogleCloudStorageUserExporter(Configuration configuration, IBackupDependencyFactory backupDependencyFactory) : base(configuration, backupDependencyFactory) { }

    protected override ICloudStorageService GetCloudStorageServiceForExport(Configuration configuration, UserConfiguration userConfiguration)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userConfiguration, "userConfiguration");

        // This is a double-checked lock. The outer check avoids locking once the service exists,
        // and the inner check stops two threads that both saw null from each creating one. Init
        // runs before the service is stored. Every later call reuses the service built with the
        // first caller's userConfiguration, whichever user it passes.
        if (_exportCloudStorageService == null)
        {
            lock (lock1)
            {
                if (_exportCloudStorageService == null)
                {
                    var service = new MelveVia.Migrate.Migration.Google.CloudStorage.GoogleCloudStorageService(configuration, true, userConfiguration);
                    service.Init();
                    _exportCloudStorageService = service;
                }
            }
        }

        return _exportCloudStorageService;
    }
}
