using System.Text.Json;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using ObbeNo.Common.Utils;
using ObbeNo.Domain.Platforms;

namespace ObbeNo.Domain.Utils;

/// <summary>
/// The environment scan's rules.
/// </summary>
public static class EnvironmentScanUtil
{
    /// <summary>
    /// An environment scan runs on the source platforms that have a scanner (the scan options the
    /// web API offers).
    /// </summary>
    public static bool CheckIsEnvironmentScanAvailable(SourcePlatform sourcePlatform)
    {
        return sourcePlatform is SourcePlatform.FileSystem or SourcePlatform.GoogleWorkspace or SourcePlatform.Office365
            or SourcePlatform.OneDrive or SourcePlatform.Exchange or SourcePlatform.Box or SourcePlatform.Dropbox
            or SourcePlatform.Imap or SourcePlatform.Zimbra or SourcePlatform.PST or SourcePlatform.HostedExchange;
    }

    /// <summary>
    /// A scan's stored file report as the summary model of its source platform (Google Drive,
    /// Dropbox and SharePoint/OneDrive carry their own figures); null when none is stored.
    /// </summary>
    public static FileReportDataBase? DeserializeFileScanReport(SourcePlatform sourcePlatform, string? report)
    {
        if (string.IsNullOrEmpty(report))
        {
            return null;
        }

        return sourcePlatform switch
        {
            SourcePlatform.GoogleWorkspace => JsonSerializer.Deserialize<GoogleDriveReportAnalysisData>(report, SystemTextJsonOptions.CamelCase),
            SourcePlatform.Dropbox => JsonSerializer.Deserialize<DropboxReportAnalysisData>(report, SystemTextJsonOptions.CamelCase),
            SourcePlatform.Office365 or SourcePlatform.OneDrive or SourcePlatform.SharePoint or SourcePlatform.SharePointOnline
                => JsonSerializer.Deserialize<SharePointReportAnalysisDatabase>(report, SystemTextJsonOptions.CamelCase),
            _ => JsonSerializer.Deserialize<FileReportDataBase>(report, SystemTextJsonOptions.CamelCase)
        };
    }

    /// <summary>
    /// A scan's stored mail report; null when none is stored.
    /// </summary>
    public static MailScanResults? DeserializeMailScanReport(string? report)
        => string.IsNullOrEmpty(report) ? null : JsonSerializer.Deserialize<MailScanResults>(report, SystemTextJsonOptions.CamelCase);
}
