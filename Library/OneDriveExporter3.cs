/*
 * Prepares and drives export from a user's OneDrive or a team site on SharePoint Online. SetUp
 * stores the run's settings and resolves the site URL into _config.AuthenticateUrl. For OneDrive
 * runs that URL comes from the user's profile, and for site runs it comes from the configured team
 * site URL. SetUp then checks that the admin account is site collection administrator there,
 * creates the CSOM and REST clients, and loads the site lists, plus users and groups outside
 * report mode. ValidateAdminAccess and the URL lookup read _config, so they depend on SetUp having
 * assigned it first.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Exceptions;
using System;
using System.Linq;

/// <summary>
/// SharePoint OneDrive Exchange reader
/// </summary>
internal partial class OneDriveExporter3 : OneDriveServiceReader
{
    /// <inheritdoc/>
    public OneDriveExporter3(Configuration configuration, ISharePointAdminService sharePointAdminService, string adminName, string excWsDomainName, string domainName, string libStoragePath, string metadataPath)
        : base(configuration, sharePointAdminService, adminName, domainName, null, true, libStoragePath, metadataPath)
    { }

    /// <inheritdoc/>
    public void ValidateAdminAccess(string domainName)
    {
        Log.Debug("URL {Url}", _config.AuthenticateUrl);
        try
        {
            // A false result becomes an UnauthorizedAccessException naming the given domainName,
            // which passes the first catch unchanged; any other failure is logged as a warning and
            // rethrown with its stack intact.
            var isAdmin = SharePointAdminService.IsSiteCollectionAdministrator(_config.AuthenticateUrl);
            Log.Debug("isAdmin {IsAdmin}");
            if (!isAdmin) throw new UnauthorizedAccessException("User:" + domainName + " is not site collection administrator of " + _config.AuthenticateUrl);
        }
        catch (UnauthorizedAccessException) { throw; }
        catch (Exception e)
        {
            Log.Warn(e, "SharePointAdminService exception", e.Message);
            throw;
        }
    }

    /// <inheritdoc/>
    public void EnsureSupportedPlatform(string domainName)
    {
        Log.Debug("Export migration platform: {Platform}", _configuration.MigrationPlatform);
        // Only these three platforms are accepted, and all of them resolve the OneDrive URL the
        // same way; any other value throws ArgumentException before a URL is set.
        switch (_configuration.MigrationPlatform)
        {
            case MigrationPlatformExport.SharePointOnlineCsomToSharePointCsom:
            case MigrationPlatformExport.SharePointOnlineCsomToAzure:
            case MigrationPlatformExport.SharePointOnlineRestToSharePointCsom:
                SetUpOneDriveUrlPathForOnline(domainName);
                break;
            default:
                throw new ArgumentException("Configuration Exception. Unsupported Export migration platform");
        }
    }

    private void SetUpOneDriveUrlPathForOnline(string domainName)
    {
        Log.Debug("Looking for OneDrive URL for Admin User {DomainName} and Source UserId {UserId}", domainName, _config.SharePointUserId);
        var personalSite = new OneDriveCsomService(ConfigurationResolver).GetOneDrive(domainName, _config.SharePointUserId, 0);
        // A missing site, or a site without profile properties, throws
        // SharePointMigrationException, so setup stops here.
        if (personalSite?.UserProfileProperties == null)
        {
            Log.Warn("No OneDrive URL found for Source UserId {Domain}. Will retry in the next intent.", _config.SharePointUserId);
            throw new MelveVia.Migrate.Migration.Microsoft.Exceptions.SharePointMigrationException("User: " + _serviceTargetUrl + " does not have OneDrive");
        }

        // Without a PublicUrl property the method returns without touching _config, and SetUp then
        // carries on with whatever AuthenticateUrl already held, throwing if that is null.
        if (!personalSite.UserProfileProperties.TryGetValue("PublicUrl", out var oneDriveUrl)) return;

        // An empty value or the literal "PublicUrlMissing" counts as having no OneDrive and throws
        // OneDriveExporterException.
        if (string.IsNullOrEmpty(oneDriveUrl) || "PublicUrlMissing".Equals(oneDriveUrl))
        {
            Log.Warn("No OneDrive URL found. Will retry in the next intent.");
            throw new OneDriveExporterException(_config.UserEmail + " - No OneDrive URL found. Will retry in the next intent.");
        }

        // The public URL becomes the server-relative base, and the personal URL becomes the
        // address that SetUp then checks admin rights on.
        _config.ServerRelativeUrl = oneDriveUrl;
        _config.AuthenticateUrl = personalSite.PersonalUrl;

        Log.Debug("CSOM OneDrive ServerRelativeUrl '{0}' Url '{1}'", _config.ServerRelativeUrl, _config.AuthenticateUrl);
    }

    /// <inheritdoc/>
    public override System.IO.Stream GetOneDriveStream(InternalDocument listItem, long startpos, long endpos, string token, int migrationSelectedItemId = 0)
    {
        // Files from 1 byte up to just under 10 MiB (10,485,760 bytes) are fetched with a null
        // token; for example, a 5 MB file drops the token, while an empty file or a 20 MiB file
        // keeps it.
        if (listItem.FileSize > 0 && listItem.FileSize < (1024 * 1024 * 10))
            token = null;

        return base.GetOneDriveStream(listItem, startpos, endpos, token, migrationSelectedItemId);
    }

    /// <inheritdoc/>
    public void ProcessLibraryByTitle(string libraryName)
    {
        // Uses the first list whose title matches under a current-culture, case-insensitive
        // comparison, so "documents" finds "Documents".
        var sharePointSiteList = _libraryLists.FirstOrDefault(item => string.Equals(item.Title, libraryName, StringComparison.CurrentCultureIgnoreCase));

        if (sharePointSiteList != null)
        {
            // The args point at the found list by its id and URL, with TestRead set; an unknown
            // title throws instead of reading anything.
            var exportLibraryItemsArgs = new GetAllLibraryItemsArgs(_configuration, sharePointSiteList.Id.ToString(), _serviceTargetUrl)
            {
                ListServerRelativeUrl = sharePointSiteList.ServerRelativeUrl,
                TestRead = true,
                SharePointDocumentLibrary = new SharePointDocumentLibrary() { Name = sharePointSiteList.Title },
            };
            ProcessFilesFolders(exportLibraryItemsArgs);
        }
        else
        {
            throw new Exception("Library " + libraryName + " was not found in the site" + _configuration.SharePointOnPremiseTeamSiteUrlExport);
        }
    }

    /// <inheritdoc/>
    public override void SetUp(bool isSitesMigration, IOneDriveConfig configSource, bool reportMode = false)
    {
        _isSitesMigration = isSitesMigration;
        // _config must be assigned before EnsureSupportedPlatform runs, because that method reads
        // the user id from it and writes the resolved URLs into it.
        _config = configSource;

        if (!isSitesMigration)
        {
            EnsureSupportedPlatform(_configuration.SharePointOnPremiseMySiteUrlExport);
        }
        else
        {
            // Team site runs need a non-empty configured URL; its resolved form becomes
            // AuthenticateUrl directly and skips the profile lookup.
            if (_configuration.SharePointOnPremiseTeamSiteUrlExport.Length == 0)
            {
                Log.Warn("OneDrive url is empty");
                throw new SharePointOnPremiseExporterException("One Drive is missing. Check configuration");
            }

            var url = SetTeamSiteUrl(_configuration.SharePointOnPremiseTeamSiteUrlExport);
            Log.Debug("OneDrive {0}", url);
            _config.AuthenticateUrl = url;
        }

        if (_config.AuthenticateUrl != null)
        {
            // With the migration API on, the resolved URL is also saved under the cache id
            // "SharePointUrl" for this user.
            if (_configuration.SharePointOnlineMigrationApi)
            {
                var sharePointUrl = new InternalObjectCache(_configuration, _userId)
                {
                    Value = _config.AuthenticateUrl,
                    UserId = _userId,
                    Id = "SharePointUrl"
                };
                sharePointUrl.Save();
            }
            var configurationResolver = new ConfigurationResolver(_configuration, Direction.Export, true);
            // The admin check runs before the CSOM and REST clients are created, so a non-admin
            // account stops setup before any lists or users are read.
            ValidateAdminAccess(OneDriveHelper.SharePointUserId(_adminUserName, _domainName));

            _csom = new OneDriveCsomService(configurationResolver);
            _request = new OneDriveRestClient(configurationResolver);

            // Report mode skips loading users and groups but still loads the site lists.
            if (!reportMode)
            {
                GetUsersAndGroups();
            }
            GetSiteLists();
        }
        else
        {
            throw new Exception("SharePoint url configuration is missing");
        }
    }
}
