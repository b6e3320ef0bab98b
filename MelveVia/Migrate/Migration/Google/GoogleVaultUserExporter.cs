namespace MelveVia.Migrate.Migration.Google;

using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google.Vault;
using NLog;


/// <summary>
/// Exports a user's mail and drive content to the vault of the configured target domain;
/// failed-item reprocessing is not supported for this platform.
/// </summary>
public class GoogleVaultUserExporter : UserExporterBase
{
    // the target domain for the exporter
    private readonly string _targetDomain;

    // the target admin for the exporter
    private readonly string _targetAdmin;

    /// <summary>
    /// Every instance logs through the single "GoogleUserExporter" logger.
    /// </summary>
    static GoogleVaultUserExporter() => _logger = LogManager.GetLogger("GoogleUserExporter");

    public GoogleVaultUserExporter(Configuration configuration)
        : base(configuration)
    {
        // Domain and admin are read once at construction, so later configuration changes do not
        // reach an existing exporter.
        _targetDomain = _configuration.GoogleExportDomain;
        _targetAdmin = _configuration.GoogleExportAdminName;
    }

    /// <summary>
    /// Process the user migration
    /// </summary>
    public override ResultStatus Process(UserConfiguration user) => base.Process(user);

    /// <summary>
    /// Test the connection to the vault of the target domain.
    /// </summary>
    public void TestConnection()
    {
        // Throwaway statistics and user configuration exist only so the vault exporter can be
        // built; nothing from the test is kept.
        UserStatistics userStatistics = new();
        // Both names are the part of the admin address before the domain, so the test runs under
        // the admin's own account.
        UserConfiguration userConfiguration = new(_configuration)
        {
            ExportName = StringUtil.GetEmailNamePart(_targetAdmin),
            ImportName = StringUtil.GetEmailNamePart(_targetAdmin)
        };

        // Create vault export
        using GoogleVaultExporter vaultExporter = new(_configuration, userConfiguration, userStatistics, _targetDomain, null);

        // test connection to the vault
        vaultExporter.TestVaultConnection();
    }

    /// <summary>
    /// Process the failed items for the account.
    /// </summary>
    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        => ProcessFailedItemsNotSupported();

    /// <summary>
    /// Check if the migration can proceed with the given configuration.
    /// </summary>
    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {
    }

    /// <summary>
    /// Process the account, export emails, drive documents etcetera
    /// </summary>
    protected override void ProcessAccount(IUserStatistics statistics)
    {
        _logger.Info("Processing account");
        _logger.Info("Items to process, mail: {UserProcessMail}", _user.ProcessMail);

        // Outside the vault export platform this method does nothing, even when mail or drive
        // processing is enabled.
        if (IsSourceEnvironmentGoogleVault())
        {
            // backup of emails and/or drive items; mail or drive or both
            if (IsBackupGmail() || IsBackupDrive())
            {
                _logger.Info("Processing vault");
                ExportVault(statistics);
            }
        }
    }

    /// <summary>
    /// Check if the migration platform is export to vault.
    /// </summary>
    private bool IsSourceEnvironmentGoogleVault() => _configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault;

    /// <summary>
    /// Check if the user process mail.
    /// </summary>
    private bool IsBackupGmail() => _user.ProcessMail && IsBackupGmailUserType();

    /// <summary>
    /// Check if the migration type is supported for saving mail.
    /// </summary>
    private bool IsBackupGmailUserType() => _user.ExportObjectType == UserType.User
                                || _user.ExportObjectType == UserType.SourcePublicFolder;

    /// <summary>
    /// Check if the user process drive.
    /// </summary>
    private bool IsBackupDrive() => _user.ProcessDocuments && IsBackupDriveUserType();

    /// <summary>
    /// Check if the migration type is supported for backup.
    /// </summary>
    private bool IsBackupDriveUserType() => _user.ExportObjectType == UserType.User
                                || _user.ExportObjectType == UserType.SourcePublicFolder;

    /// <summary>
    /// Check if the user migrate chats.
    /// </summary>
    private bool IsMigrateChats() => _configuration.GoogleExportMigrateChats && IsMigrateChatsUserType();


    /// <summary>
    /// Check if the migration type is supported.
    /// </summary>
    private bool IsMigrateChatsUserType() => _user.ExportObjectType == UserType.User
                               || _user.ExportObjectType == UserType.SourcePublicFolder;

    /// <summary>
    /// Export the vault and process the stored ids.
    /// </summary>
    /// <param name="statistics">The statistics.</param>
    private void ExportVault(IUserStatistics statistics)
    {
        try
        {
            // The status is set to active before the exporter is created, so a failure during
            // construction still leaves the user marked active.
            statistics.UpdateStatus(message: "Processing vault", state: MigrationState.Active);

            // Create vault export
            using GoogleVaultExporter vaultExporter = new(_configuration, _user, statistics, _targetDomain, _monitor);

            // Process 
            vaultExporter.Process();

            // Without an import monitor the export still runs, but no stored ids are handed on.
            if (_monitor != null)
            {
                // check if emails and chats are handled and process stored ids
                if (IsBackupGmail() || IsMigrateChats())
                    _monitor.ProcessStoredIds(statistics, MessageType.Gmail, null);

                // check drive document stored ids are handled and process them
                if (IsBackupDrive())
                    _monitor.ProcessStoredIds(statistics, MessageType.GoogleDrive, null);
            }
        }
        catch (Exception ex)
        {
            // During a controller stop the exception is not logged, but it is still rethrown
            // below.
            if (!Controller.Stop)
            {
                _logger.Error(ex, "Unexpected exception when exporting, will be skipped.");
            }

            // Rethrowing lets the base processing see the failure; the logged "will be skipped"
            // only describes the log entry.
            throw;
        }
    }

}
