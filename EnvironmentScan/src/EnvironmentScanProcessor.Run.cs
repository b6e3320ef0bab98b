using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System.IO;
using System.Threading.Tasks;

using ScanProcess = MelveVia.Migrate.Migration.Core.EnvironmentScan;

/// <summary>
/// The entry half of the scan process: one item a process. The mail scan runs when the item asks for
/// any mail content (the orchestrator of the source platform, none for a platform without one), the
/// drive/file scan when it asks for files (the scanner of the report type).
/// </summary>
public sealed partial class EnvironmentScanProcessor
{
    public async Task Run(ScanProcess.ScannerProcessArguments arguments, Configuration cfg)
    {
        ThrowIf.Argument.IsNull(arguments, nameof(arguments));
        ThrowIf.Argument.IsNull(cfg, nameof(cfg));

        var options = arguments.Options;
        var item = options.ItemToScan;
        Logger.Info("Scanning {0} ({1})", item.ExportUserName, options.ReportType);
        // The scan's stores are kept in the batch's folders and its scan folders, which SQLite does not create.
        FolderStructure.CreateRequiredFolders(cfg, false);
        Directory.CreateDirectory(cfg.StorageContext.GetEnvironmentScanDataFolder(cfg.ApplicationName));
        Directory.CreateDirectory(cfg.StorageContext.GetEnvironmentScanStatisticsFolder(cfg.ApplicationName));

        if (item.ScanEmails || item.ScanCalendar || item.ScanContacts || item.ScanTasks || item.ScanNotes)
        {
            await ProcessEmails(options, cfg);
        }

        if (item.ScanFiles)
        {
            await RunEnvironmentScanner(cfg, options);
        }
    }
}
