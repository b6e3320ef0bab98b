/*
 * Reads SharePoint on-premise export data using the export admin name, password and domain from
 * the configuration. SetUp first asks the export team site for its migration API version header.
 * It rejects a server version that the chosen migration platform cannot export from, and only then
 * runs the base setup. The report and site detail methods pass straight through to inherited
 * readers.
 */
using System;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;

namespace MelveVia.Migrate.Migration.SharePoint;

internal sealed class SharePointOneDriveReader : OneDriveExporter3, ISharePointReportServiceReader, Microsoft.Interfaces.IOneDriveServiceReader
{
	public SharePointOneDriveReader(Configuration configuration, string serviceURI, string version, ISharePointAdminService svc)
		: base(configuration, svc, configuration.SharePointOnPremiseAdminNameExport, configuration.SharePointOnPremiseAdminPasswordExport, configuration.SharePointOnPremiseDomainNameExport, serviceURI, version)
	{
	}

	public override void SetUp(bool pageSiteCollections, IOneDriveConfig migrationConfigSettings, bool extendedSetup = false)
	{
		OneDriveRestClient restClient = new OneDriveRestClient(new MelveVia.Migrate.Migration.SharePoint.Common.ConfigurationResolver(_configuration, MelveVia.Migrate.Migration.Core.Enums.Direction.Export, false));
		// Reads the MigApiVersion response header from the export team site URL, starting at retry
		// count 0. The value is empty when the response carries no headers.
		string versionHeader = restClient.FetchHeaderValue(_configuration.SharePointOnPremiseTeamSiteUrlExport, 0);
		// A value with a suffix after ':' is cut at the first colon and parsed again, e.g.
		// "16.0.0.1234:x" becomes 16.0.0.1234. An empty or null header passes through with version
		// left null.
		if (!Version.TryParse(versionHeader, out var version) && !string.IsNullOrEmpty(versionHeader))
		{
			int colonIndex = versionHeader.IndexOf(':');
			if (colonIndex != -1)
			{
				versionHeader = versionHeader.Substring(0, colonIndex);
			}
			if (!Version.TryParse(versionHeader, out version))
			{
				throw new SharePointExporterException("ERROR: Invalid version number : " + versionHeader + " found in the Base URL");
			}
		}
		bool unsupported = false;
		// Version 15 is rejected for every platform except SharePointToSeamless, and any version
		// below 16 is rejected for SharePointToIEW and SPAgenticAI. For example, 15.0 with
		// SharePointToSeamless passes, while 15.0 with SharePointToIEW fails. A null version skips
		// the check entirely.
		if (version != null && ((version.Major < 16 && (_configuration.MigrationPlatform == MigrationPlatformExport.SharePointToIEW || _configuration.MigrationPlatform == MigrationPlatformExport.SPAgenticAI)) || (version.Major == 15 && _configuration.MigrationPlatform != MigrationPlatformExport.SharePointToSeamless)))
		{
			unsupported = true;
		}
		if (unsupported)
		{
			throw new SharePointExporterException($"SharePoint platform {version} is not supported Export to {_configuration.MigrationPlatform}");
		}
		// Reached only when the version check passed, so base setup never runs against a rejected
		// server.
		base.SetUp(pageSiteCollections, migrationConfigSettings, extendedSetup);
	}

	public void ProcessFilesFoldersReport(InternalSharePointList sharePointLists, ProcessReportItemDelegate processReportItem, SharePointScanProcessUserContext processUserContext)
	{
		GetFilesFoldersReport(sharePointLists, processReportItem, processUserContext);
	}

	public SharePointSiteDetail GetSiteDetails(string site)
	{
		// Site details come from the configured authenticate URL, starting at retry count 0.
		return GetSiteAdminsSiteTitle(_config.AuthenticateUrl, 0);
	}
}
