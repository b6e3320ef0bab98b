/*
 * Backs up one account's content, dispatching to separate steps for mail, documents, calendar,
 * contacts and chat attachments according to the object type and the user's per-content flags.
 * Each step asks the subclass for a cloud storage service, has the injected factory build a
 * matching exporter, and runs it. Steps share the _configuration, _user, _monitor and _logger
 * members that this class does not declare. They run in a fixed order, and any step's exception is
 * rethrown, so the steps after a failing one do not run.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using System;

namespace MelveVia.Migrate.Migration.Backup;

/// <summary>
/// Subclasses decide where backups are written by supplying the cloud storage service.
/// </summary>
public abstract class BackupUserExporter : UserExporterBase
{
    /// <summary>
    /// Builds every per-content exporter and the file service that document and chat steps read
    /// streams through.
    /// </summary>
    private readonly IBackupDependencyFactory _backupDependencyFactory;

    protected BackupUserExporter(Configuration configuration,
        IBackupDependencyFactory backupDependencyFactory)
        : base(configuration)
    {
        // A missing factory fails at construction rather than midway through a backup.
        _backupDependencyFactory = backupDependencyFactory ?? throw new ArgumentNullException(nameof(backupDependencyFactory));
    }

    /// <summary>
    /// A backup run takes the same steps as ProcessAccountFailedItems below.
    /// </summary>
    protected override void ProcessAccount(IUserStatistics statistics)
    {
        // A full run and a retry of failed items take the same path, so every selected content
        // type is backed up again either way.
        ProcessAccountFailedItems(statistics);
    }

    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
    {
        _logger.Trace("Starting ProcessAccountFailedItems for BackupUserExporter");
        _logger.Trace("Checking backup restore settings: {Settings}", _configuration.BackupRestoreSettings);

        // The status is set before any flag is checked, so an account with no content flags set is
        // still marked in progress.
        statistics.UpdateStatus(Constants.MigrationStatus.Processing, MigrationState.InProgress);

        // Mail, calendar, contacts and chat attachments need UserType.User, while documents below
        // also accept MailMoveGroup.
        if (_user.ObjectType == UserType.User && _user.ProcessMail)
        {
            _logger.Info("Starting mail backup for user: {UserName}");
            ProcessMail(statistics);
        }

        if (_user.ObjectType == UserType.User || _user.ObjectType == UserType.MailMoveGroup)
        {
            if (_user.ProcessDocuments)
            {
                _logger.Info("Starting document backup for user: {UserName}");
                ProcessDocuments(statistics);
            }
        }

        if (_user.ObjectType == UserType.User && _user.ProcessCalendar)
        {
            _logger.Info("Starting calendar backup for user: {UserName}");
            ProcessCalendar(statistics);
        }

        if (_user.ObjectType == UserType.User && _user.ProcessContacts)
        {
            _logger.Info("Starting contacts backup for user: {UserName}");
            ProcessContacts(statistics);
        }


        // Chat Attachments
        if (_user.ObjectType == UserType.User && _user.ProcessChatAttachments)
        {
            _logger.Info("Starting chat messages backup for user: {UserName}");
            ProcessChatAttachments(statistics);
        }
    }

    /// <summary>
    /// The body is empty, so no check runs at this point for backups.
    /// </summary>
    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {

    }

    /// <summary>
    /// Called once at the start of each step, so steps never share a storage service instance.
    /// </summary>
    protected abstract ICloudStorageService GetCloudStorageServiceForExport(Configuration configuration,
        UserConfiguration userConfiguration);

    private void ProcessMail(IUserStatistics statistics)
    {
        try
        {
            var cloudStorageService = GetCloudStorageServiceForExport(_configuration, _user);

            var backupRestoreMailsExporter = _backupDependencyFactory.BuildBackupRestoreMailsExporter(_configuration,
                _user, cloudStorageService, statistics, _monitor);

            backupRestoreMailsExporter.Process();
        }
        catch (Exception exception)
        {
            // The error is logged only when no stop was requested, but it is rethrown either way
            // so the caller sees the failure.
            if (!Controller.Stop)
            {
                _logger.Error(exception, "An error occurred while running BackupRestoreMailsExporter.");
            }
            throw;
        }
    }

    private void ProcessDocuments(IUserStatistics statistics)
    {
        try
        {
            var cloudStorageService = GetCloudStorageServiceForExport(_configuration, _user);
            var backupRestoreDocumentExporter = _backupDependencyFactory.BuildBackupRestoreDocumentExporter(_configuration, _user, cloudStorageService, statistics, _monitor);

            var backupFileService = _backupDependencyFactory.BuildBackupFileService(_configuration, cloudStorageService);
            // This replaces the monitor's stream getter. Each stream request takes a new temp file
            // name from StorageContext, and the FileSourceStream callback fetches the document
            // through backupFileService under that name.
            _monitor.SourceStreamGetter = new DisposableStreamGetter(options =>
            {
                var tempFileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
                return new FileSourceStream(tempFileName, (document, start, end) => backupFileService.GetFileStream(document, tempFileName));
            });

            backupRestoreDocumentExporter.Process();
        }
        catch (Exception exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error(exception, "An error occurred while running BackupRestoreDocumentExporter.");
            }
            throw;
        }
    }

    private void ProcessCalendar(IUserStatistics statistics)
    {
        try
        {
            var cloudStorageService = GetCloudStorageServiceForExport(_configuration, _user);

            var backupRestoreCalendarsExporter = _backupDependencyFactory.BuildBackupRestoreCalendarsExporter(_configuration, _user, cloudStorageService, statistics);
            // The calendar ids returned here are the input for the appointment export, so
            // calendars must be processed before appointments.
            var calendarItemIds = backupRestoreCalendarsExporter.Process();

            var backupRestoreAppointmentsExporter = _backupDependencyFactory.BuildBackupRestoreAppointmentsExporter(_configuration, _user, cloudStorageService, statistics);
            backupRestoreAppointmentsExporter.Process(calendarItemIds);

            // The monitor is optional for calendars and is only told about the calendar once both
            // exporters have finished.
            if (_monitor is not null)
            {
                _monitor.ProcessCalendar(statistics);
            }
        }
        catch (Exception exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error(exception, "An error occurred while running BackupRestoreCalendarExporter.");
            }
            throw;
        }
    }

    private void ProcessContacts(IUserStatistics statistics)
    {
        try
        {
            var cloudStorageService = GetCloudStorageServiceForExport(_configuration, _user);
            var backupRestoreContactsExporter = _backupDependencyFactory.BuildBackupRestoreContactsExporter(_configuration, _user, cloudStorageService, statistics, _monitor);

            backupRestoreContactsExporter.Process();
        }
        catch (Exception exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error(exception, "An error occurred while running BackupRestoreContactsExporter.");
            }
            throw;
        }
    }

    private void ProcessChatAttachments(IUserStatistics statistics)
    {
        try
        {
            var cloudStorageService = GetCloudStorageServiceForExport(_configuration, _user);
            var backupRestoreChatAttachmentsExporter = _backupDependencyFactory.BuildBackupRestoreChatAttachmentsExporter(_configuration, _user, cloudStorageService, statistics, _monitor);

            var backupFileService = _backupDependencyFactory.BuildBackupFileService(_configuration, cloudStorageService);
            // This sets the same kind of getter as the document step, replacing the one that step
            // left on the monitor.
            _monitor.SourceStreamGetter = new DisposableStreamGetter(options =>
            {
                var tempFileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
                return new FileSourceStream(tempFileName, (document, start, end) => backupFileService.GetFileStream(document, tempFileName));
            });

            backupRestoreChatAttachmentsExporter.Process();
        }
        catch (Exception exception)
        {
            if (!Controller.Stop)
            {
                _logger.Error(exception, "An error occurred while running BackupRestoreChatAttachmentsExporter.");
            }
            throw;
        }
    }
}
