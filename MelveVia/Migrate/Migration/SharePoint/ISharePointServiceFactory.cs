using MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
/// Each method returns a report reader for one connection kind, bound to both a user id and an
/// export user id.
/// </summary>
public interface ISharePointServiceFactory
{
    /// <summary>
    /// Used when connecting to normal SharePoint Online
    /// </summary>
    ISharePointReportServiceReader SharePointServiceReaderReport(string userId, string userIdExport);

    /// <summary>
    /// Used when connecting to normal SharePoint On-Premise
    /// </summary>
    ISharePointReportServiceReader SharePointOnPremiseServiceReaderReport(string userId, string userIdExport);

    /// <summary>
    /// Used when connecting to SharePoint using the Migration API
    /// </summary>
    ISharePointReportServiceReader SharePointMigrationApiServiceReportReader(string userId, string userIdExport,
        bool isGoogleSharedDrive);
}
