/*
 * Hands out report readers for an environment scan, all built on one configuration and one admin
 * service that the constructor creates. The resolver must not be null; its Configuration is read
 * once, and the admin service comes from OneDriveSharePointObjectFactory. Each method builds a new
 * reader on every call around the given userId and userIdExport, so the readers share the admin
 * service and configuration but nothing else.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi;

namespace MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;

public class SharePointServiceFactory : ISharePointServiceFactory
{
    private readonly ISharePointAdminService _oneDriveAdminService;
    private readonly Configuration _configuration;

    public SharePointServiceFactory(IConfigurationResolver configurationResolver)
    {
        ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));

        _configuration = configurationResolver.Configuration;
        _oneDriveAdminService = new OneDriveSharePointObjectFactory(configurationResolver).
            CreateOneDriveAdminService(false);
    }

    public ISharePointReportServiceReader SharePointServiceReaderReport(string userId, string userIdExport)
    {
        return new SharePointReportReader(_configuration, userId, userIdExport, _oneDriveAdminService);
    }

    /// <summary>
    /// Returns a SharePointOneDriveReader rather than a SharePointReportReader, built from the same
    /// inputs.
    /// </summary>
    public ISharePointReportServiceReader SharePointOnPremiseServiceReaderReport(string userId, string userIdExport)
    {
        return new SharePointOneDriveReader(_configuration, userId, userIdExport, _oneDriveAdminService);
    }

    public ISharePointReportServiceReader SharePointMigrationApiServiceReportReader(string userId, string userIdExport, bool isGoogleSharedDrive)
    {
        return new MigrationApiReportServiceReader(_oneDriveAdminService, _configuration, userId, userIdExport, isGoogleSharedDrive);
    }
}
