/*
 * Exports a user's or site's documents from on-premises SharePoint, using OneDriveExporter3 as the
 * reader and OneDriveExporter2 as the batch processor. Each account pass first calls
 * InitDocumentExporter, which builds the reader into _sharePoint. ProceedToDocumentMigration then
 * decides from the user's object type and ProcessDocuments flag whether any export runs. The
 * normal pass processes the library in batches, while the failed-item pass loads recorded document
 * failures and hands them to ExportDocuments, which either reruns the full process or retries only
 * those items depending on MigrationType. GetSharePointVersion and GetExportPath check the
 * configured site against the detected server version, and PrepareReadTestContent, TestUsers and
 * TestReadContent support connection tests.
 */
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.SharePoint.Exceptions;
using Microsoft.SharePoint.Client;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;

namespace MelveVia.Migrate.Migration.SharePoint;

public class SharePointOnPremiseUserExporter : UserExporterBase
{
    /// <summary>
    /// Reader built by InitDocumentExporter and null until then; TestUsers and TestReadContent
    /// tolerate null and ExportDocuments checks for it.
    /// </summary>
    private OneDriveExporter3 _sharePoint;

    /// <summary>
    /// Assigns _logger a logger named after this class before any instance is used.
    /// </summary>
    static SharePointOnPremiseUserExporter()
    {
        _logger = LogManager.GetLogger(nameof(SharePointOnPremiseUserExporter));
    }

    public SharePointOnPremiseUserExporter(Configuration configuration) : base(configuration)
    {
    }

    /// <summary>
    /// Every account pass goes through the batched document export.
    /// </summary>
    protected override void ProcessAccount(IUserStatistics statistics)
    {
        ProcessAccountAdvanceExportGroup(statistics);
    }

    /// <summary>
    /// Sets the reader up on the user's site, then exports its documents in batches as the failed
    /// item retry does, when the user's object type and settings call for documents.
    /// </summary>
    private void ProcessAccountAdvanceExportGroup(IUserStatistics statistics)
    {
        // The reader must exist before the export at the end, which passes _sharePoint on;
        // IsSitesMigration returns false while _user is null.
        InitDocumentExporter(_user.ImportName, _user.ExportName, IsSitesMigration());

        if (!ProceedToDocumentMigration())
            return;

        statistics.UpdateStatus("Processing Documents...", MigrationState.Processing);
        // The failed-item path in ExportDocuments builds its batch manager with the same limits,
        // so both paths batch alike.
        var exportBatchManager = new ExportBatchManager(_configuration, _user.ImportName, 262144000L, 250);
        // ProcessRetryFailedItems makes this same Process(null, false) call for normal migrations.
        new OneDriveExporter2(_configuration, _sharePoint, _user, _monitor, exportBatchManager, statistics, GetFailedItemManager()).Process(null, false);
    }

    /// <summary>
    /// Returns true only for Pf, SpUserMyFiles or SpO365Site users that are a sites migration or
    /// process documents. IsSitesMigration itself requires ProcessDocuments, so the second test
    /// comes down to ProcessDocuments; for example, an SpO365Site user with ProcessDocuments false
    /// gets false. _user must be set, since it is read directly.
    /// </summary>
    private bool ProceedToDocumentMigration()
    {
        bool isObjectTypeForBlockFiles = _user.ObjectType is UserType.Pf or UserType.SpUserMyFiles or UserType.SpO365Site;

        if (!isObjectTypeForBlockFiles)
            return false;

        bool isValidMigrationType = IsSitesMigration() || _user.ProcessDocuments;

        return isValidMigrationType;

    }

    /// <summary>
    /// Retries earlier document failures: it rebuilds the reader, applies the same eligibility
    /// check as the normal pass, then fetches failures of type ProcessDocument for this user's
    /// import and export names.
    /// </summary>
    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
    {
        InitDocumentExporter(_user.ImportName, _user.ExportName, IsSitesMigration());

        if (!ProceedToDocumentMigration())
            return;

        var failedItems = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.ProcessDocument, _user.ExportName);

        // A null or empty list ends the pass with a debug log, so ExportDocuments is reached only
        // with items.
        if (failedItems.IsNullOrEmpty())
        {
            _logger.Debug("No failed items for {ImportName}", _user.ImportName);
            return;
        }

        if (!failedItems.IsNullOrEmpty()) ExportDocuments(_user, statistics, failedItems);
    }

    /// <summary>
    /// Splits SharePointOnPremiseTestTeamSiteExport at its last slash into a site path and a
    /// library title, and builds a UserConfiguration for that site under the configured team site
    /// URL. For example, "/team/Docs" gives sitePath "team" and libraryTitle "Docs", while a value
    /// with no slash keeps sitePath "/" and uses the whole trimmed value as the title.
    /// </summary>
    public void PrepareReadTestContent(out string libraryTitle, out UserConfiguration team, out string sitePath)
    {
        var lastIndexOfSlash = _configuration.SharePointOnPremiseTestTeamSiteExport.LastIndexOf('/');
        sitePath = "/";
        if (lastIndexOfSlash != -1)
        {
            sitePath = _configuration.SharePointOnPremiseTestTeamSiteExport.Substring(0, lastIndexOfSlash).Trim('/');
            libraryTitle = _configuration.SharePointOnPremiseTestTeamSiteExport.Substring(lastIndexOfSlash + 1);
        }
        else
        {
            libraryTitle = _configuration.SharePointOnPremiseTestTeamSiteExport.Trim('/');
        }

        var exportRootFolder = _configuration.SharePointOnPremiseTeamSiteUrlExport;
        team = new UserConfiguration
        {
            ExportName = exportRootFolder + "/" + sitePath,
            ImportName = sitePath,
            DocumentsPath = libraryTitle
        };
    }

    /// <summary>
    /// Reads _vti_pvt/service.cnf from the site's base URL with the configured admin credentials
    /// and domain, and derives the platform from the vti_extenderversion value. It throws unless
    /// that platform equals the configured MigrationPlatform. An empty siteUrl falls back to
    /// GetExportPath, which throws when its settings are missing.
    /// </summary>
    public void GetSharePointVersion(string siteUrl)
    {
        if (string.IsNullOrEmpty(siteUrl)) siteUrl = GetExportPath();

        if (string.IsNullOrEmpty(siteUrl))
        {
            throw new SharePointOnPremiseExporterException("Export SharePoint site url is not defined");
        }

        var webRequestHelper = new WebRequestHelper(_configuration);

        var result = webRequestHelper.MakeGetRequest(SharePointPathHelper.GetBaseUrl(siteUrl, false) + "/_vti_pvt/service.cnf", string.Empty,
            _configuration.SharePointOnPremiseAdminNameExport, _configuration.SharePointOnPremiseAdminPasswordExport, false,
            0, _configuration.SharePointOnPremiseDomainNameExport);

        MigrationPlatformExport exportPlatform;

        // A response without the SR marker cannot be classified and fails with the raw response in
        // the message.
        if (result.Contains("vti_extenderversion:SR"))
        {
            var indexOfString = result.IndexOf("vti_extenderversion:SR", StringComparison.Ordinal);
            // The marker is 22 characters, so skipping 23 also drops the one character after it.
            // Everything from there to the end of the response is trimmed and parsed, and new
            // Version throws if that text is not a version string.
            var skip23Characters = 23;
            if (indexOfString != -1)
            {
                var textVersion = result.Substring(indexOfString + skip23Characters).Trim();
                if (string.IsNullOrEmpty(textVersion))
                {
                    throw new SharePointOnPremiseExporterException("Unable to get the version of SharePoint (2)");
                }

                var sharePointVersion = new Version(textVersion);
                if (sharePointVersion.Major == 16)
                    exportPlatform = sharePointVersion.MinorRevision > 10337
                        ? MigrationPlatformExport.SharePoint2019OnPremise
                        : MigrationPlatformExport.SharePoint2016OnPremise;
                else
                    exportPlatform = MigrationPlatformExport.SharePoint2013OnPremise;
            }
            else
            {
                throw new SharePointOnPremiseExporterException("Unable to get the version of SharePoint" + result);
            }
        }
        else
        {
            throw new SharePointOnPremiseExporterException(
                "Sharepoint on premise export required but version is not detected: " + result);
        }

        if (_configuration.MigrationPlatform != exportPlatform)
            throw new SharePointOnPremiseExporterException(
                "Migration platform required does not match the product version detected");
    }

    /// <summary>
    /// Builds the export site URL from the team site URL and the directory part of the test site
    /// value. Both settings are required, and the messages for each missing one are collected so a
    /// single exception reports all of them. For example, "/team/Docs" is trimmed to "team/Docs"
    /// and yields the team site URL plus "/team"; a value with no slash yields the team site URL
    /// alone.
    /// </summary>
    private string GetExportPath()
    {
        var stringBuilder = new StringBuilder();
        if (string.IsNullOrEmpty(_configuration.SharePointOnPremiseTeamSiteUrlExport))
        {
            stringBuilder.AppendLine("SharePoint export site url required");
        }

        if (string.IsNullOrEmpty(_configuration.SharePointOnPremiseTestTeamSiteExport))
        {
            stringBuilder.AppendLine("SharePoint test export site url required");
        }

        if (!string.IsNullOrEmpty(stringBuilder.ToString()))
        {
            throw new SharePointOnPremiseExporterException(stringBuilder.ToString());
        }

        var exportPath = string.Empty;
        if (!string.IsNullOrEmpty(_configuration.SharePointOnPremiseTestTeamSiteExport) && !string.IsNullOrEmpty(_configuration.SharePointOnPremiseTeamSiteUrlExport))
        {
            var importPath = _configuration.SharePointOnPremiseTestTeamSiteExport.TrimStart('/');
            var indexOfLastSlash = importPath.LastIndexOf('/');
            if (indexOfLastSlash != -1)
            {
                exportPath = _configuration.SharePointOnPremiseTeamSiteUrlExport + "/" +
                             importPath.Substring(0, indexOfLastSlash);
            }
            else
            {
                exportPath = _configuration.SharePointOnPremiseTeamSiteUrlExport;
            }
        }

        return exportPath;
    }

    /// <summary>
    /// Sets _user before building the reader so IsSitesMigration and the later export steps see
    /// this user.
    /// </summary>
    public void InitDocumentExporter(UserConfiguration user, bool processSites)
    {
        _user = user;
        InitDocumentExporter(user.ImportName, user.ExportName, processSites);
    }

    /// <summary>
    /// Builds a fresh reader for the given import and export names and stores it in _sharePoint.
    /// Import platforms other than Exchange, Local or cloud storage throw and leave any previous
    /// reader in place.
    /// </summary>
    public void InitDocumentExporter(string userId, string userIdExport, bool processSites)
    {
        // The TryParse result is not checked, so whatever DateHelper leaves in cutoverDate is
        // passed to the reader.
        DateHelper.TryParse(_configuration.CutoverExportDate, out var cutoverDate);
        OneDriveExporter3 sharePoint = new OneDriveExporter3(_configuration, _monitor, cutoverDate);

        if (_configuration.IsExchangeImport())
        {
            sharePoint.InitialiseOneDriveUser(userId, processSites, userIdExport, false);
            _sharePoint = sharePoint;
        }
        else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Local || _configuration.IsCloudStorageImport())
        {
            sharePoint.InitialiseOneDriveUser(userId, processSites, userIdExport, false);
            _sharePoint = sharePoint;
        }
        else
        {
            throw new SharePointOnPremiseExporterException("Invalid configuration for migration export");
        }
    }

    /// <summary>
    /// Allows the migration only for Exchange WS, Local or cloud storage imports, and only when the
    /// current user processes documents; every other case throws.
    /// </summary>
    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {
        if (_configuration.IsExchangeWsImport())
        {
            if (!_user.ProcessDocuments)
            {
                throw new SharePointOnPremiseExporterException("Not processing the document library");
            }
        }
        else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Local || _configuration.IsCloudStorageImport())
        {
            if (!_user.ProcessDocuments)
            {
                throw new SharePointOnPremiseExporterException("Not processing the document library");
            }
        }
        else
        {
            throw new SharePointOnPremiseExporterException("TestMigrationSoo min not implemented yet");
        }
    }

    /// <summary>
    /// True only when a user is set, the import is SharePoint Online, cloud storage or Local, the
    /// export object type is SpO365Site, and documents are processed.
    /// </summary>
    private bool IsSitesMigration()
    {
        if (_user == null)
        {
            return false;
        }

        return (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointOnline || _configuration.IsCloudStorageImport() || _configuration.MigrationPlatformImport == MigrationPlatformImport.Local) &&
               _user.ExportObjectType == UserType.SpO365Site && _user.ProcessDocuments;
    }

    /// <summary>
    /// Does nothing unless the configuration is on-premises SharePoint, a reader has been built,
    /// and the user is a sites migration or processes documents. While retries run, the status
    /// shows CompletedWithErrors.
    /// </summary>
    internal void ExportDocuments(UserConfiguration team, IUserStatistics statistics,
     IEnumerable<FailedItemRetry> failedItems)
    {
        if (_configuration.IsSharePointOnPremise(true) && _sharePoint != null && (IsSitesMigration() || _user.ProcessDocuments))
        {
            statistics.UpdateStatus("Processing failed items",
                MigrationState.CompletedWithErrors);

            _logger.Info("Retry failed items");

            var exportBatchManager =
                new ExportBatchManager(_configuration, team.ImportName, 262144000L, 250);

            var sharePointImporter =
                new OneDriveExporter2(_configuration, _sharePoint, team, _monitor, exportBatchManager, statistics, GetFailedItemManager());

            ProcessRetryFailedItems(failedItems, sharePointImporter);

            // After the retries, the monitor handles the stored document ids for these statistics;
            // a null monitor skips this step.
            _monitor?.ProcessStoredIds(statistics, MessageType.ProcessDocument, null);
        }
    }

    /// <summary>
    /// Normal migrations rerun the full process and ignore the list; any other MigrationType
    /// retries only the given items.
    /// </summary>
    private void ProcessRetryFailedItems(IEnumerable<FailedItemRetry> failedItems, IOneDriveExporter sharePointImporter)
    {
        if (_configuration.MigrationType == MigrationType.Normal)
        {
            sharePointImporter.Process(null, false);
        }
        else
        {
            sharePointImporter.ProcessFailedItems(failedItems, null);
        }
    }

    /// <summary>
    /// Lists site users through the reader, and does nothing if InitDocumentExporter has not run.
    /// </summary>
    public void TestUsers()
    {
        _sharePoint?.GetSiteUsers(null);
    }

    /// <summary>
    /// Rejects an empty library title, then reads that library by title through the reader if one
    /// exists.
    /// </summary>
    public void TestReadContent(string libraryTitle)
    {
        global::MelveVia.Migrate.Common.ThrowIf.Argument.IsEmpty(libraryTitle, nameof(libraryTitle));
        _sharePoint?.ProcessLibraryByTitle(libraryTitle);
    }
}
