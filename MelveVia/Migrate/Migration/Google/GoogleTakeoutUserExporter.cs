/*
 * Exports one user's data through Google Takeout when the configured platform is GoogleTakeout.
 * ProcessAccount decides whether the user needs work: only a GWM user with mail or document
 * processing turned on qualifies. ProcessTakeoutUserData then marks the statistics as running,
 * runs a disposable Takeout exporter to completion, and afterwards lets the monitor, if one is
 * set, handle the stored ids for each message type.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using NLog;
using System;
using MelveVia.Migrate.Migration.Google.Takeout;

namespace MelveVia.Migrate.Migration.Google
{
  public class GoogleTakeoutUserExporter : UserExporterBase
  {
    private readonly string                     _bucketName;
    private readonly string _adminName;
    
    /// <summary>
    /// Sets the logger inherited from the base class before any instance is built.
    /// </summary>
    static GoogleTakeoutUserExporter()
    {
      _logger = LogManager.GetLogger("GoogleUserExporter");
    }

    public GoogleTakeoutUserExporter(Configuration configuration) : base(configuration)
    {
      _bucketName = _configuration.GoogleCloudStorageDomainNameExport;
      _adminName = _configuration.GoogleExportAdminName;
    }

    public override ResultStatus Process(UserConfiguration user)
    {
      return base.Process(user);
    }

    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
    {
    }

    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {
    }

    protected override void ProcessAccount(IUserStatistics statistics)
    {
      _logger.Info("Processing account");
      _logger.Info("Items to process, mail: {UserProcessMail}", _user.ProcessMail);

      if (IsTakeoutMigrationPlatform())
      {
        if (NeedsMailProcessing() || NeedsDocumentProcessing())
        {
          ProcessTakeoutUserData(statistics);
        }
      }
    }

    private bool IsTakeoutMigrationPlatform()
    {
      return _configuration.MigrationPlatform == MigrationPlatformExport.GoogleTakeout;
    }

    private bool NeedsMailProcessing()
    {
      return _user.ProcessMail && _user.ExportObjectType == UserType.GWMUser;
    }

    private bool NeedsDocumentProcessing()
    {
      return _user.ProcessDocuments && _user.ExportObjectType == UserType.GWMUser;
    }

    private void ProcessTakeoutUserData(IUserStatistics statistics)
    {
      try
      {
        statistics.UpdateStatus("Processing Takeout", MigrationState.Running);

        // The using declaration disposes the exporter when the try block ends, before the catch
        // runs on failure.
        using var takeoutExport = new GoogleTakeoutExporter(_configuration, _user, statistics, _bucketName, _monitor);
        takeoutExport.Process();

        if (_monitor != null)
        {
          // Mail ids are processed as Email; documents need both Folder and File, and both checks
          // use the same flags as the entry test in ProcessAccount.
          if (NeedsMailProcessing())
          {
            _monitor.ProcessStoredIds(statistics, MessageType.Email);
          }

          if (NeedsDocumentProcessing())
          {
            _monitor.ProcessStoredIds(statistics, MessageType.Folder);
            _monitor.ProcessStoredIds(statistics, MessageType.File);
          }
        }
      }
      catch (Exception ex)
      {
        // Logging is suppressed once the controller is stopping, but the exception is rethrown in
        // every case so the caller decides what happens to the user.
        if (!Controller.Stop)
        {
          _logger.Error(ex, "Unexpected exception when exporting, will be skipped.");
        }
        throw;
      }
    }

  }
}
