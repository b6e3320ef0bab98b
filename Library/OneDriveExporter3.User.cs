using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using System;

/// <summary>
/// The SharePoint on-premises user export's reader: built from the export settings alone, then
/// pointed at one user's site or personal drive.
/// </summary>
internal partial class OneDriveExporter3
{
    /// <summary>
    /// The monitor and the cutover date come as the user export hands them; no reader member reads
    /// either.
    /// </summary>
    public OneDriveExporter3(Configuration configuration, IImportMonitor monitor, DateTime cutoverDate)
        : base(configuration,
            new SharePointOnPremiseAdminService(configuration, new OneDriveCsomService(new ConfigurationResolver(configuration, Direction.Export))),
            configuration.SharePointOnPremiseAdminNameExport, configuration.SharePointOnPremiseDomainNameExport, null, true, null, null)
    {
    }

    /// <summary>
    /// Sets the import and export names, then sets the reader up on the team site (a sites
    /// migration) or on the user's personal site.
    /// </summary>
    public void InitialiseOneDriveUser(string userId, bool processSites, string userIdExport, bool reportMode)
    {
        _userId = userId;
        _serviceTargetUrl = userIdExport;
        SetUp(processSites, new SharePointOnPremiseConfig(_configuration.SharePointOnPremiseDomainNameExport, userIdExport, processSites,
            _configuration.SharePointOnPremiseMySiteUrlExport, _configuration.SharePointOnPremiseTeamSiteUrlExport), reportMode);
    }
}
