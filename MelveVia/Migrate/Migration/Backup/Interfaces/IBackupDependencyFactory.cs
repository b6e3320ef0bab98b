/*
 * Declares the factory that builds each backup restore exporter and the backup file service from
 * shared configuration, cloud storage and, for the exporters, user configuration and statistics.
 * The calendar and appointment builders take no import monitor, and the file service builder takes
 * neither user configuration, statistics nor a monitor.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupDependencyFactory
{
    IBackupRestoreDocumentExporter BuildBackupRestoreDocumentExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        ICloudStorageService storageService,
        IUserStatistics userStatistics,
        IImportMonitor importMonitor);

    IBackupRestoreMailsExporter BuildBackupRestoreMailsExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        ICloudStorageService storageService,
        IUserStatistics userStatistics,
        IImportMonitor importMonitor);

    /// <summary>
    /// The exporter built here has a Process that takes a list of string calendar IDs, the same
    /// List&lt;string&gt; type that the calendar exporter's Process returns.
    /// </summary>
    IBackupRestoreAppointmentExporter BuildBackupRestoreAppointmentsExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        ICloudStorageService storageService,
        IUserStatistics userStatistics);

    IBackupRestoreCalendarExporter BuildBackupRestoreCalendarsExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        ICloudStorageService storageService,
        IUserStatistics userStatistics);

    IBackupRestoreContactExporter BuildBackupRestoreContactsExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        ICloudStorageService storageService,
        IUserStatistics userStatistics,
        IImportMonitor importMonitor);

    IBackupRestoreChatAttachmentsExporter BuildBackupRestoreChatAttachmentsExporter(
    Configuration configuration,
    UserConfiguration userConfiguration,
    ICloudStorageService storageService,
    IUserStatistics userStatistics,
    IImportMonitor importMonitor);

    /// <summary>
    /// Takes only configuration and storage, unlike every exporter builder above.
    /// </summary>
    IBackupFileService BuildBackupFileService(
        Configuration configuration,
        ICloudStorageService storageService);
}
