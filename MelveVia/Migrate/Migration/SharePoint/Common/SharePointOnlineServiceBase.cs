/*
 * Imports documents into a SharePoint Online document library, either a user's OneDrive or a team
 * site or sub site. Initialise must run first. It finds or provisions the target site, waiting for
 * it where needed. It then sets the authenticate URL, resolves the library, creates its required
 * fields and builds the path manager, the migration API configuration and the list-level ACL
 * items. After that, ImportFile handles one document at a time under a lock. It sends attachments
 * to ProcessAttachment, skips items already recorded (optionally patching their permissions) and
 * otherwise uploads through UploadCsitDocument. Every outcome is reported through ProcessResult or
 * ItemResultsHelper, and every new item is cached as an InternalSharePointItemImport record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Msg = MelveVia.Migrate.Migration.Sharepoint.Common.Resources.Msg;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using Microsoft.Graph.Models.ODataErrors;
using NLog;
using FileCsom = global::MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom.FileCsom;
using FolderCsom = global::MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom.FolderCsom;
using SharePointPathHelper = global::MelveVia.Migrate.Migration.Microsoft.Models.SharePointPathHelper;
using GetAllLibraryItemsArgs = global::MelveVia.Migrate.Migration.Microsoft.Models.Args.GetAllLibraryItemsArgs;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// The underscore fields are filled during Initialise and then read by every upload. The permission
/// and user group managers are not assigned in this class, yet ImportFile and UploadCsitDocument
/// call them.
/// </summary>
public abstract class SharePointOnlineServiceBase
{
    /// <summary>
    /// One static logger is shared by all instances, named from the resource value.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(Msg.Logger);
    /// <summary>
    /// Each instance has its own lock manager. ImportFile locks per document, and
    /// ProvisionAttachmentFolders locks per folder prefix, so the check for an item and its
    /// creation happen under one lock.
    /// </summary>
    protected readonly GlobalLockManager LockManager = new();

    protected readonly IConfigurationResolver ConfigurationResolver;
    protected readonly IDbAccess DocumentLoader;
    protected readonly IGraphService GraphService;
    protected readonly ISharePointAdminService SharePointAdminService;
    protected readonly IOneDriveCsom OneDriveCsom;
    protected readonly IOneDriveRest OneDriveRest;
    protected readonly UserConfiguration UserConfiguration;
    protected readonly IUserStatistics UserStatistics;

    /// <summary>
    /// Holds Guid.Empty until InitialiseExecute copies the Id of the library found by
    /// GetListUniqueId.
    /// </summary>
    protected Guid _documentListUniqueId;
    protected Dictionary<string, InternalDocument> _folderMap = [];
    /// <summary>
    /// Its AuthenticateUrl, ServerRelativeUrl and ListTitle are written during initialisation, and
    /// every upload path reads them.
    /// </summary>
    protected IOneDriveConfig _oneDriveConfig;
    protected ISharePointLibraryManager _sharePointLibraryManager;
    protected ISharePointPathManager _sharePointPathManager;
    protected string _teamSiteDocumentLibraryTitle;
    /// <summary>
    /// Created in the constructor, but its MaxPath is set only once the library's server-relative
    /// URL is known.
    /// </summary>
    protected PathTruncator _truncatePath;

    /// <summary>
    /// When set, Provision takes the site URL from it rather than validating the configured team
    /// site, and ProvisionAndValidateTeamSite skips its length checks.
    /// </summary>
    protected readonly string UnifiedGroupMicrosoftTeamSharePointUrl;

    /// <summary>
    /// Seven dependencies are null-checked. userStatistics, graphService and the team URL may be
    /// null. Status updates use null-conditional calls on UserStatistics, and Provision's site
    /// lookups go through GraphService.
    /// </summary>
    protected SharePointOnlineServiceBase(
        UserConfiguration userConfiguration,
        ISharePointAdminService sharePointAdminService,
        IOneDriveConfig oneDriveConfig,
        IOneDriveCsom oneDriveCsom,
        IOneDriveRest oneDriveRest,
        IConfigurationResolver configurationResolver,
        IDbAccess documentLoader,
        IUserStatistics userStatistics,
        IGraphService graphService = null,
        string unifiedGroupMicrosoftTeamUrl = null)
    {
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
        ThrowIf.Argument.IsNull(sharePointAdminService, nameof(sharePointAdminService));
        ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
        ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
        ThrowIf.Argument.IsNull(oneDriveRest, nameof(oneDriveRest));
        ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
        ThrowIf.Argument.IsNull(documentLoader, nameof(documentLoader));

        OneDriveCsom = oneDriveCsom;
        OneDriveRest = oneDriveRest;

        ConfigurationResolver = configurationResolver;
        GraphService = graphService;
        DocumentLoader = documentLoader;
        UserStatistics = userStatistics;

        _oneDriveConfig = oneDriveConfig;
        SharePointAdminService = sharePointAdminService;
        UserConfiguration = userConfiguration;
        // The truncator is bound to this import's name, and its path limit is adjusted later in
        // InitialiseExecute.
        _truncatePath = new PathTruncator(ConfigurationResolver.Configuration, UserConfiguration.ImportName);

        UnifiedGroupMicrosoftTeamSharePointUrl = unifiedGroupMicrosoftTeamUrl;
        // The library manager is built here, but it is only pointed at a site in InitialiseExecute
        // once the authenticate URL is known.
        _sharePointLibraryManager = new SharePointLibraryManager(ConfigurationResolver.Configuration, userStatistics, userConfiguration, oneDriveCsom);
    }

    public Guid DocumentListUniqueId => _documentListUniqueId;

    /// <summary>
    /// Reads the library manager's list map. InitialiseExecute looks up the target library's role
    /// assignments in it, and DocumentLibraryItems reads a library's server-relative URL from it.
    /// </summary>
    public Dictionary<Guid, InternalSharePointList> SiteLists => _sharePointLibraryManager.SiteLists;

    protected readonly HashSet<string> ProcessedFoldersIds = [];

    /// <summary>
    /// List-level ACL entries built from the target library's role assignments. They are passed to
    /// every permission resolution, and the list stays empty when the library is missing from
    /// SiteLists.
    /// </summary>
    protected List<AclItem> _listAclItems = [];
    /// <summary>
    /// The highest list item id seen by DocumentLibraryItems. It only ever grows, starting from
    /// zero.
    /// </summary>
    protected int _currentListItemId;

    protected ISharePointPermissionManager _sharePointPermissionManager;
    protected ISharePointUserGroupManager _sharePointUserGroupManager;
    /// <summary>
    /// Set and validated in InitialiseExecute. Attachment URIs and permission paths use its parent
    /// site, list path and root folder id.
    /// </summary>
    protected IMigrationApiConfiguration _migrationApiConfiguration;

    /// <summary>
    /// Wraps one BatchResult and one size message so the helper updates the stored document and
    /// statistics together. In this file, code 200 with the file size marks an upload, 201 with
    /// size 0 an item already present, and 500 a failed validation.
    /// </summary>
    protected void ProcessResult(string documentId, string message, long size, int code, string hash, FailedItemRetry failedItemRetry, string extraDetail = null)
    {
        ItemResultsHelper.ProcessResults(ConfigurationResolver.Configuration, DocumentLoader, UserStatistics,
            [
                new BatchResult(documentId, code, message, null, null, null)
                {
                    // The hash travels with the result. A null extraDetail is stored as an empty
                    // string.
                    Hash = hash,
                    ExtraDetail = extraDetail ?? string.Empty,
                    FailedItem = failedItemRetry,
                }
            ],
            MessageType.Updated,
            [
                new ImportMessageBase(documentId, size),
            ],
            UserConfiguration.ImportName);
    }

    /// <summary>
    /// The single entry point for setup. isSitesMigration chooses team site provisioning over
    /// waiting for the user's OneDrive, and both paths continue through the same library setup.
    /// </summary>
    protected void Initialise(bool isSitesMigration)
    {
        InitialiseExecute(isSitesMigration);
    }

    /// <summary>
    /// Works out the team site URL, makes sure the site exists (creating it when configuration
    /// allows) and finally stores that URL as the authenticate URL.
    /// </summary>
    private void Provision()
    {
        SharePointTeamSiteImport teamSiteImport = new(UserConfiguration.ImportName, UserConfiguration.FamilyName, UserConfiguration.ObjectType);

        // Modern team sites need the tenant SharePoint URL to validate the site. An empty URL
        // fails the import before any lookup.
        if (UserConfiguration.ObjectType == UserType.ModernTeamSite)
        {
            if (ConfigurationResolver.SharePointUrl.Length == 0)
            {
                Logger.Warn(Msg.Logger113);
                throw new SharePointImporterException(Msg.Msg9029);
            }

            teamSiteImport.ValidateTeamSite(ConfigurationResolver.SharePointUrl);
            Logger.Debug(Msg.Logger114, teamSiteImport);
        }
        else
        {
            // An absolute team URL is used as given. Otherwise the value is treated as relative
            // and appended to the tenant SharePoint URL, so /sites/team becomes that URL followed
            // by /sites/team.
            teamSiteImport.SiteUrl = Uri.TryCreate(UnifiedGroupMicrosoftTeamSharePointUrl, UriKind.Absolute, out _)
                ? UnifiedGroupMicrosoftTeamSharePointUrl
                : ConfigurationResolver.SharePointUrl + UnifiedGroupMicrosoftTeamSharePointUrl;
        }

        // A sub site can only be created once its parent exists, so this branch polls until the
        // sub site is visible or the configured timeout passes.
        if (teamSiteImport.SubSite)
        {
            ProvisionAndValidateTeamSite(teamSiteImport);

            // found means the parent site was seen, providing means the create request was already
            // sent, and provision means the sub site itself is visible.
            var provision = false;
            var providing = false;
            var found = false;

            var timeout = new Stopwatch();
            timeout.Start();
            // The limit is in milliseconds, and each pass ends with a 30-second wait. A limit of
            // 300000 therefore allows roughly ten passes.
            while (timeout.Elapsed < TimeSpan.FromMilliseconds(ConfigurationResolver.Configuration.SharePointProvisionSitesTimeoutCheck))
            {
                UserStatistics?.UpdateStatus(Msg.Msg9077, MigrationState.Processing);

                // Once the parent has been seen it is not looked up again, and later passes only
                // check the sub site.
                if (!found)
                {
                    found = GraphGetSharePointSiteFromUrl(teamSiteImport.ParentSiteUrl) != null;
                }

                Logger.Debug(Msg.Logger115, found, timeout.ElapsedMilliseconds, TimeSpan.FromMilliseconds(ConfigurationResolver.Configuration.SharePointProvisionSitesTimeoutCheck));
                if (found)
                {
                    UserStatistics?.UpdateStatus(Msg.Msg9005, MigrationState.Processing);
                    Logger.Debug(Msg.Logger038);
                    provision = GraphGetSharePointSiteFromUrl(teamSiteImport.SiteUrl) != null;

                    // The sub-site create request is sent at most once. If provisioning is
                    // switched off and the sub site is missing, the import fails on the first pass
                    // after the parent is found.
                    if (!provision && !providing && ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
                    {
                        UserStatistics?.UpdateStatus(Msg.Msg9004, MigrationState.Processing);

                        Logger.Debug(Msg.Logger116, teamSiteImport.SiteUrl);
                        OneDriveCsom.CreateSubTeamSite(teamSiteImport.ParentSiteUrl, teamSiteImport);
                        Logger.Debug(Msg.Logger117, teamSiteImport.SiteUrl);

                        UserStatistics?.UpdateStatus(Msg.Msg9080, MigrationState.Processing);

                        providing = true;
                    }
                    else if (!provision && !ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
                    {
                        throw new SharePointImporterException(teamSiteImport.SiteUrl + Msg.Msg3447);
                    }

                    // Only a visible sub site ends the loop early. A pass that just sent the
                    // create request still waits and checks again.
                    if (provision)
                    {
                        break;
                    }
                }
                // Blocks the current thread for up to 30 seconds between passes.
                Thread.CurrentThread.Join(30000);
            }

            // After a timeout, a parent never found and a sub site that never appeared are
            // reported with different messages.
            if (!provision && !found)
            {
                throw new SharePointImporterException(Msg.Msg874);
            }

            if (!provision)
            {
                throw new SharePointImporterException(Msg.Msg3379);
            }
        }
        else
        {
            // A top-level site is validated, looked up once and created when it is missing and
            // provisioning is allowed. There is no polling after creation here.
            ProvisionAndValidateTeamSite(teamSiteImport);

            var siteUrlGraph = GraphGetSharePointSiteFromUrl(teamSiteImport.SiteUrl);
            if (siteUrlGraph == null && ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
            {
                var timer = new Stopwatch();
                timer.Start();

                Logger.Debug(Msg.Logger118, teamSiteImport.SiteUrl);
                UserStatistics?.UpdateStatus(Msg.Msg3369, MigrationState.Processing);
                OneDriveCsom.CreateTeamSite(ConfigurationResolver.SharePointAdminUrl, teamSiteImport.SiteUrl,
                    teamSiteImport.Name, ConfigurationResolver.AdminUserName);
                // Logs how long the creation call took.
                Logger.Debug(Msg.Logger069, teamSiteImport.SiteUrl, timer.Elapsed);
            }
            else if (siteUrlGraph == null)
            {
                throw new SharePointImporterException(teamSiteImport.SiteUrl + Msg.Msg3448);
            }
        }

        // InitialiseExecute rejects an empty value here, so every successful path must reach this
        // line.
        _oneDriveConfig.AuthenticateUrl = teamSiteImport.SiteUrl;
    }

    /// <summary>
    /// Returns the Graph site, or null when the lookup raises an ODataError. An unsupported-query
    /// error is raised again as FailMigrationException and stops the whole migration. Other
    /// exception types are not caught.
    /// </summary>
    private global::Microsoft.Graph.Models.Site GraphGetSharePointSiteFromUrl(string url)
    {
        try
        {
            // Splits the URL into host name and site path, the two parts the Graph site lookup
            // takes.
            O365GroupHelper.GetHostAndPath(url,
                out var host,
                out var path, false, false, true);
            return GraphService.Sites.GetSharePointSite(path, host);
        }
        catch (ODataError oDataError)
        {
            if ("Request_UnsupportedQuery".Equals(oDataError.Error.Code, StringComparison.OrdinalIgnoreCase))
            {
                throw new FailMigrationException(oDataError);
            }

            Logger.Error(oDataError, Msg.Msg1406 + oDataError.Message);
        }

        return null;
    }

    /// <summary>
    /// Enforces a URL length limit that differs for top-level sites and sub sites. Both failures
    /// throw with the URL length and the allowed length in the message.
    /// </summary>
    private void ProvisionAndValidateTeamSite(SharePointTeamSiteImport teamSiteImport)
    {
        if (!string.IsNullOrEmpty(UnifiedGroupMicrosoftTeamSharePointUrl))
        {
            return;
        }

        if (!teamSiteImport.IsValidTeamSiteLength && !teamSiteImport.SubSite)
        {
            Logger.Warn(Msg.Logger119, 136, teamSiteImport.ValidTeamSiteLength);
            throw new SharePointImporterException($"{Msg.Msg9032}{136}: documentUrl={teamSiteImport.SiteUrl.Length}, validTeamSiteLength={teamSiteImport.ValidTeamSiteLength}, Contact in via website chat or raise a support ticket and include the full error message for investigation.");
        }

        if (!teamSiteImport.IsValidTeamSiteLength && teamSiteImport.SubSite)
        {
            Logger.Warn(Msg.Logger120, 255, teamSiteImport.ValidTeamSiteLength);
            throw new SharePointImporterException($"{Msg.Msg1633}{255}: documentUrl={teamSiteImport.SiteUrl.Length}, validTeamSiteLength={teamSiteImport.ValidTeamSiteLength}, Contact in via website chat or raise a support ticket and include the full error message for investigation.");
        }
    }

    /// <summary>
    /// Without an education license it first asks whether the user already has a OneDrive and
    /// returns when it does. With the license, creation is requested directly. Any error is logged
    /// and rethrown.
    /// </summary>
    private void ProvisionUser(string exportName)
    {
        try
        {
            if (!ConfigurationResolver.Configuration.SharePointEducationLicense)
            {
                //check if the user has a onedrive account already
                var odUrl = SharePointAdminService.GetOneDriveSiteUrl(_oneDriveConfig);
                // The admin service can answer with the NoOneDrive sentinel rather than an empty
                // value, so both count as no OneDrive.
                if (!string.IsNullOrEmpty(odUrl) && !SharePointConstants.NoOneDrive.Equals(odUrl))
                {
                    return;
                }

                UserStatistics?.UpdateStatus(Msg.Msg1621, MigrationState.Processing);
                CreateOneDriveForUser(exportName);
                return;
            }
            UserStatistics?.UpdateStatus(Msg.Msg1621, MigrationState.Processing);
            CreateOneDriveForUser(exportName);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, Msg.Logger039, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Turns the import name into an email address on the tenant domain and enqueues personal site
    /// creation for that single user through the admin URL. An empty name throws before any call.
    /// </summary>
    private void CreateOneDriveForUser(string exportName)
    {
        ThrowIf.Argument.IsEmpty(exportName, nameof(exportName));

        string userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(exportName, ConfigurationResolver.Domain, false);
        OneDriveCsom.CreatePersonalSiteEnqueueBulk(ConfigurationResolver.SharePointAdminUrl, [userEmail]);
    }

    /// <summary>
    /// Polls for the user's OneDrive URL every 30 seconds until it appears or the configured
    /// timeout passes. Creation is requested at most once on the way, and the found URL becomes the
    /// authenticate URL.
    /// </summary>
    private void InitialiseOneDrive()
    {
        try
        {
            Logger.Debug(Msg.Logger121);
            var timer = new Stopwatch();
            timer.Start();

            UserStatistics?.UpdateStatus(Msg.Msg1629, MigrationState.Processing);

            var stop = false;
            while (timer.Elapsed < TimeSpan.FromMilliseconds(ConfigurationResolver.Configuration.SharePointProvisionSitesTimeoutCheck))
            {
                var odSite = SharePointAdminService?.GetOneDriveSiteUrl(_oneDriveConfig);

                if (string.IsNullOrEmpty(odSite) || SharePointConstants.NoOneDrive.Equals(odSite))
                {
                    Logger.Warn(Msg.Logger106);

                    // With provisioning switched off, a missing OneDrive fails on the first pass.
                    if (!ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
                    {
                        throw new SharePointImporterException(Msg.Msg9017);
                    }

                    // stop makes sure creation is requested only once however many passes follow.
                    if (ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite && !stop)
                    {
                        ProvisionUser(UserConfiguration.ImportName);
                        stop = true;
                    }

                    // The status message tells the sentinel answer apart from an empty one.
                    if (SharePointConstants.NoOneDrive.Equals(odSite))
                    {
                        Logger.Debug(Msg.Logger122);
                        UserStatistics?.UpdateStatus(Msg.Msg9010, MigrationState.Processing);
                    }
                    else
                    {
                        Logger.Debug(Msg.Logger057);
                        UserStatistics?.UpdateStatus(Msg.Msg9011, MigrationState.Processing);
                    }

                    Thread.CurrentThread.Join(30000);
                }
                else
                {
                    if (_oneDriveConfig == null)
                    {
                        break;
                    }

                    // The first URL found becomes the authenticate URL, and polling ends.
                    _oneDriveConfig.AuthenticateUrl = odSite;
                    Logger.Debug(Msg.Logger107, _oneDriveConfig.AuthenticateUrl);
                    break;
                }
            }

            // A sentinel left in the authenticate URL fails with the user's email. A timeout with
            // no URL leaves the value unchanged, and InitialiseExecute's empty check then applies.
            if (_oneDriveConfig?.AuthenticateUrl?.Contains(SharePointConstants.NoOneDrive) == true)
            {
                throw new SharePointImporterException(string.Format(Msg.Msg9007, _oneDriveConfig.UserEmail));
            }
        }
        catch (Exception ex)
        {
            // Failures are logged as warnings and rethrown unchanged.
            Logger.Warn(ex, Msg.Logger040, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// The order matters. The site must be resolved before the library manager is initialised, the
    /// library before its id and path, and those before the path manager, the migration API
    /// configuration and the ACL items, which all take them.
    /// </summary>
    private void InitialiseExecute(bool isSitesMigration)
    {
        Logger.Debug(Msg.Msg9039, ConfigurationResolver.Configuration.MigrationPlatform);

        if (!isSitesMigration)
        {
            InitialiseOneDrive();
        }
        else
        {
            Provision();
        }

        // Both setup paths are expected to leave an authenticate URL, and an empty one stops the
        // import here.
        if (string.IsNullOrEmpty(_oneDriveConfig.AuthenticateUrl))
        {
            Logger.Warn(Msg.Logger123);
            throw new SharePointImporterException(Msg.Logger123);
        }

        // Points the library manager at the resolved site before any library lookup below.
        _sharePointLibraryManager.Initialise(_oneDriveConfig.AuthenticateUrl);

        // The target library title comes from GivenName for modern team sites and from the
        // configured default library name for the two media object types. Each is required. For
        // other types the title is left as it was before the lookup.
        if (UserConfiguration.ObjectType == UserType.ModernTeamSite)
        {
            _teamSiteDocumentLibraryTitle = UserConfiguration.GivenName;

            if (string.IsNullOrEmpty(_teamSiteDocumentLibraryTitle))
            {
                throw new SharePointImporterException(Msg.Msg9056);
            }
        }
        else if (UserConfiguration.ObjectType is UserType.CublicaVoice or UserType.PanoptoVideosAudio)
        {
            _teamSiteDocumentLibraryTitle = ConfigurationResolver.Configuration.SharePointDefaultDocumentLibraryName;

            if (string.IsNullOrEmpty(_teamSiteDocumentLibraryTitle))
            {
                throw new SharePointImporterException(Msg.Msg9051);
            }
        }

        // No matching library fails the import before any field or path setup.
        var lib = _sharePointLibraryManager.GetListUniqueId(isSitesMigration, _teamSiteDocumentLibraryTitle);
        if (lib == null)
        {
            throw new SharePointImporterException(Msg.Msg9068);
        }
        _documentListUniqueId = lib.Id;

        // validate and create required fields
        _sharePointLibraryManager.CheckCreateRequiredFields(_documentListUniqueId);

        _oneDriveConfig.ServerRelativeUrl = lib.ServerRelativeUrl;
        // The truncation limit shrinks by the library path plus one separator. A ServerRelativeUrl
        // of /sites/team/Shared Documents has 28 characters, so MaxPath = 389 - 28 - 1 = 360.
        _truncatePath.MaxPath = 389 - _oneDriveConfig.ServerRelativeUrl.Length - 1;

        // Built only once the list id and server-relative URL are set. The last flag is true only
        // for the PanoptoVideosAudio object type.
        _sharePointPathManager = new SharePointPathManager(ConfigurationResolver.Configuration, UserConfiguration.ImportName, _oneDriveConfig, _documentListUniqueId,
            UserConfiguration.ObjectType == UserType.PanoptoVideosAudio);

        _oneDriveConfig.ListTitle = lib.Title;
        Logger.Debug(Msg.Logger124, _oneDriveConfig);

        // Fetched for the resolved site and list title, then validated before any upload or
        // attachment URI uses it.
        _migrationApiConfiguration = OneDriveCsom.GetMigrationApiConfiguration(_oneDriveConfig.AuthenticateUrl, _oneDriveConfig.ListTitle);

        _migrationApiConfiguration.Validate();

        // List-level ACL items are built from the library's role assignments, with a flag set when
        // the export object type is Microsoft Teams. A library missing from SiteLists only logs a
        // warning and leaves the list empty.
        if (SiteLists.ContainsKey(_documentListUniqueId))
        {
            _listAclItems = OneDriveHelper.AddAclItems(ConfigurationResolver.Configuration, SiteLists[_documentListUniqueId].SharePointRoleAssignment, false, true, UserConfiguration.ExportObjectType == UserType.MicrosoftTeams);
        }
        else
        {
            Logger.Warn(Msg.Logger125, _documentListUniqueId);
        }
    }

    /// <summary>
    /// Returns whatever the admin service reports for the user's OneDrive URL, which may be empty
    /// or the NoOneDrive sentinel.
    /// </summary>
    public virtual string BaseTestConnections()
    {
        return SharePointAdminService.GetOneDriveSiteUrl(_oneDriveConfig);
    }

    /// <summary>
    /// Email attachments and team stream attachments both take the attachment path in ImportFile
    /// rather than the normal file path.
    /// </summary>
    protected bool IsEmailAttachmentTeamChannelArchive(InternalDocument document)
    {
        return document.StreamType == DocumentLocationType.EmailAttachment ||
               document.StreamType == DocumentLocationType.TeamStreamAttachment;
    }

    /// <summary>
    /// An email attachment already recorded at its original location is not uploaded again: its URI
    /// is built from the recorded path and it is reported as 201 with size 0. Every other
    /// attachment gets its folder chain created and is uploaded from the in-memory FileBytes under
    /// an owner group, then tracked and reported as 200.
    /// </summary>
    protected void ProcessAttachment(InternalDocument document, List<UploadedDocument> uploadedDocuments, SharePointPathManagerEmailAttachmentOutput emailAttachmentOutput, ISharePointUserGroupManager sharePointUserGroupManager)
    {
        if (document.StreamType == DocumentLocationType.EmailAttachment && _sharePointPathManager.TryGetFolderFileByOriginalLocation(document, out var folderFile))
        {
            uploadedDocuments?.Add(new UploadedDocument
            {
                DocumentUri = $"{_migrationApiConfiguration.ParentSite}{_migrationApiConfiguration.ListServerRelativePath}/{folderFile.Path}",
                FileName = document.FileName,
                IsExist = InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(ConfigurationResolver.Configuration, UserConfiguration.ImportName,
                    document.OriginalLocation, _documentListUniqueId, out _)
            });
            ProcessResult(document.Id, Msg.Msg9027, 0, 201, document.Hash, document.FailedItemRetry);
        }
        else
        {
            // Each folder on the attachment path must exist before the file upload that targets
            // it.
            ProvisionAttachmentFolders(emailAttachmentOutput.FolderPath);

            // Uploads run as the admin by default. Email attachments are attributed to the mailbox
            // owner's address instead.
            string userGroupName = ConfigurationResolver.AdminUserName;
            if (document.StreamType == DocumentLocationType.EmailAttachment)
            {
                userGroupName = AsUserEmailHelper.ImportExportAsEmailAddress(UserConfiguration.ImportName,
                    ConfigurationResolver.Domain, false);
            }

            // The whole attachment content is taken from FileBytes, so no source stream getter is
            // involved.
            using var mem = new MemoryStream(document.FileBytes);
            var path = SharePointHelper.EnsureCorrectCsomPath(
                _migrationApiConfiguration.ListServerRelativePathLastSegment,
                emailAttachmentOutput.FolderPath,
                emailAttachmentOutput.FileName);

            // A group that cannot be resolved is only logged. The upload still runs, with null
            // principal ids.
            if (!sharePointUserGroupManager.TryGetAddUserGroup(userGroupName, SharePointConstants.OwnerSuffix, out UserGroupDetailed adminUserGroup, false))
            {
                Logger.Debug(Msg.Logger126, userGroupName, document.StreamType);
            }
            
            FileCsom fileUpload = OneDriveCsom.UploadFileChunk(_oneDriveConfig.AuthenticateUrl, document, mem, null,
                path,
                Guid.NewGuid(), adminUserGroup?.PrincipalId, adminUserGroup?.PrincipalId);

            // Folder documents are uploaded but not added to the uploaded-documents list.
            if (!document.IsFolder)
            {
                uploadedDocuments?.Add(new UploadedDocument
                {
                    DocumentUri = $"{_migrationApiConfiguration.ParentSite}{fileUpload.DecodedUrl}",
                    FileName = document.FileName,
                    IsExist = InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(ConfigurationResolver.Configuration,
                        UserConfiguration.ImportName, document.OriginalLocation, _documentListUniqueId, out _)
                });
            }

            // Records the link from the original location to the new URL and unique id.
            ItemResultsHelper.TrackDocumentsIds(ConfigurationResolver.Configuration, UserConfiguration.ImportName, document.FileName, document.OriginalUriLocation,
                $"{_migrationApiConfiguration.ParentSite}{fileUpload.DecodedUrl}", string.Empty,
                string.Empty, fileUpload.UniqueId.ToString(),
                document.OriginalLocation);

            // Reported as 200 with the full file size.
            ProcessResult(document.Id, SharePointConstants.UploadFileChunk, document.FileSize, 200, document.Hash, document.FailedItemRetry);
        }
    }

    /// <summary>
    /// Creates each prefix of the folder path in turn, so a/b/c yields a, then a/b, then a/b/c. A
    /// prefix already recorded for this list is skipped. Each new folder is cached with its list
    /// item id and the id of its parent.
    /// </summary>
    private void ProvisionAttachmentFolders(string folderpath)
    {
        var parts = folderpath.Split(SharePointConstants.FolderSeparators, StringSplitOptions.RemoveEmptyEntries);
        var linkPath = new StringBuilder();

        foreach (var item in parts)
        {
            linkPath.Append($"{item}/");

            var linkpath = linkPath.ToString().Trim('/');
            Logger.Debug(Msg.Logger127, linkpath);
            // The lock key is the prefix with its trailing slash, such as a/b/, taken per prefix
            // rather than for the whole path.
            using (var gl = LockManager.AquireLock(new InternalDocument(ConfigurationResolver.Configuration,
                       UserConfiguration.ImportName, null), null, ConfigurationResolver.Configuration.MigrationPlatform,
                       linkPath.ToString(), false))
            {
                var lib = InternalSharePointItemImportHelper.GetByPath(ConfigurationResolver.Configuration, UserConfiguration.ImportName, _documentListUniqueId, linkpath);
                if (lib != null)
                {
                    continue;
                }

                var path = SharePointHelper.EnsureCorrectCsomPath(
                    _migrationApiConfiguration.ListServerRelativePathLastSegment,
                    linkpath);

                FolderCsom newFolder = OneDriveCsom.CreateFolder(_oneDriveConfig.AuthenticateUrl, path);

                // The parent of a/b is a. When no record exists for the parent path, the list's
                // root folder id becomes the parent id.
                PathHelper.GetParentPathTrimmed(linkpath, out var parent);
                var parentFolder = InternalSharePointItemImportHelper.GetByPath(ConfigurationResolver.Configuration, UserConfiguration.ImportName, _documentListUniqueId, parent);

                var docItem = new InternalSharePointItemImport(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
                {
                    Path = linkpath,
                    DocumentOriginalLocation = string.Empty,
                    Hash = string.Empty,
                    IsOriginalLocation = true,
                    Id = newFolder.UniqueId.ToString(),
                    ListItemId = newFolder.Id,
                    Size = 0,
                    ListUniqueId = _documentListUniqueId,
                    ParentId = parentFolder?.Id ?? _migrationApiConfiguration.RootFolderId.ToString()
                };

                // Caching the folder lets later prefixes and later attachments find it by path and
                // skip creating it again.
                InternalSharePointItemImportHelper.AddUpdateCache(docItem);
            }
        }
    }

    /// <summary>
    /// The per-document entry point, and it runs entirely under the document's lock. Validation
    /// failures are reported as 500. Items already recorded are reported as 201, unless migration
    /// is forced or this is a hash retry (fileHashRetry above zero). Everything else is uploaded.
    /// Errors are reported as failures and swallowed, unless they are hashed stream errors,
    /// FailMigrationException, or throwException is set.
    /// </summary>
    public void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments, DisposableStreamGetter streamGetter, GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch = false, bool throwException = false, int fileHashRetry = 0)
    {
        try
        {
            using (var gl = LockManager.AquireLock(document, null, ConfigurationResolver.Configuration.MigrationPlatform, null, false))
            {
                var validateErrorMessage = "";
                // An invalid file is reported with the validator's message and never uploaded.
                if (!SharePointOnlineValidation.IsValidFile(document, ConfigurationResolver.Configuration, out validateErrorMessage))
                {
                    ProcessResult(document.Id, validateErrorMessage, document.FileSize, 500, null, document.FailedItemRetry);
                    return;
                }

                if (IsEmailAttachmentTeamChannelArchive(document))
                {
                    SharePointPathManagerEmailAttachmentOutput emailAttachmentOutput = _sharePointPathManager.GetEmailPath(document);
                    ProcessAttachment(document, uploadedDocuments, emailAttachmentOutput, _sharePointUserGroupManager);
                    return;
                }

                SharePointPathManagerFileOutput filePath = _sharePointPathManager.GetFilePath(document, UserConfiguration);
                // A forced migration deletes the existing list item first, and it also disables
                // the skip below, so the file is uploaded again.
                if (filePath.ForceMigration)
                {
                    OneDriveCsom.DeleteListItem(_oneDriveConfig.AuthenticateUrl, _documentListUniqueId, filePath.ItemId);
                }

                if (_sharePointPathManager.TryGetFolderFileByOriginalLocation(document, out InternalSharePointItemImport item)
                    && !filePath.ForceMigration
                    && fileHashRetry == 0)
                {
                    // With permission patching on, an existing item gets the document's current
                    // ACL in its cached record, resolved and patched permissions and its
                    // sharing-link parameters, without being uploaded again.
                    if (ConfigurationResolver.Configuration.SharePointPatchPermissions)
                    {
                        item.AclList = document.AclList;
                        item.SetConfiguration(ConfigurationResolver.Configuration);
                        InternalSharePointItemImportHelper.AddUpdateCache(item);

                        var fileRelative = (!string.IsNullOrEmpty(filePath.FolderPath) ? filePath.FolderPath.EnsureStartsWithSlash() : string.Empty) + "/" + filePath.FileName;
                        var sh = _sharePointPermissionManager.ResolvePermissions(document, _documentListUniqueId, fileRelative,
                            true, true, _listAclItems);
                        if (sh != null)
                        {
                            _sharePointPermissionManager.PatchPermission(sh, document, fileRelative);
                        }
                        _sharePointPermissionManager.ApplySharingLinkParameters(document.AclList, new Guid(item.Id), item.ListUniqueId, document.Id);
                    }

                    ProcessResult(document.Id, Msg.Msg9027, 0, 201, document.Hash, document.FailedItemRetry);
                    return;
                }

                // Last-modified and creator accounts are mapped to owner groups. Unresolved ones
                // give null principal ids for the upload.
                _sharePointUserGroupManager.TryGetAddUserGroup(document.LastModifiedBy, SharePointConstants.OwnerSuffix, out UserGroupDetailed lastModifiedByUserGroup, true);
                _sharePointUserGroupManager.TryGetAddUserGroup(document.CreatedBy, SharePointConstants.OwnerSuffix, out UserGroupDetailed createdByUserGroup, true);

                // A null stream tells UploadCsitDocument to open the source through the stream
                // getter.
                UploadCsitDocument(document, null, uploadedDocuments, filePath.FileName, filePath.FolderPath,
                    streamGetter, lastModifiedByUserGroup?.PrincipalId, createdByUserGroup?.PrincipalId);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, Msg.Logger041, ex.Message);

            // Hashed stream errors are rethrown before any failure is recorded for the document.
            if (WebRequestHelper.IsHashedStreamException(ex))
            {
                throw;
            }

            // Any other error marks the document as failed with the exception message and its
            // retry data.
            ItemResultsHelper.ProcessResults(ConfigurationResolver.Configuration, DocumentLoader, UserStatistics,
                [
                    new BatchResult(document.Id, ItemResult.RESULT_FAILURE, ex.Message, null, null, document.FailedItemRetry)
                ],
                MessageType.Updated,
                UserConfiguration.ImportName);
            if (ex is FailMigrationException)
            {
                throw;
            }

            if (throwException)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Uploads to the folder path under the list's server-relative URL, taking the content from mem
    /// when given or otherwise from a stream opened through the getter. The result is then cached,
    /// tracked and reported as a success, and ACLs are applied when ShouldApplyAcls allows.
    /// </summary>
    private void UploadCsitDocument(InternalDocument document, Stream mem, List<UploadedDocument> uploadedDocuments, string fileName,
        string folderPath, DisposableStreamGetter streamGetter, string updatedBy, string createdBy)
    {
        var path = SharePointHelper.EnsureCorrectCsomPath(
            _oneDriveConfig.ServerRelativeUrl,
            folderPath,
            fileName);

        FileCsom fileUpload;
        if (mem != null)
        {
            fileUpload = OneDriveCsom.UploadFileChunk(_oneDriveConfig.AuthenticateUrl, document, mem, null, path, Guid.NewGuid(), updatedBy, createdBy);
        }
        else
        {
            using var sourceGetStream = streamGetter(null);
            // File system sources are opened with a length argument of 0, while every other source
            // is opened with the file size. Both streams are disposed after the upload.
            using var source = sourceGetStream.Stream(document, 0, document.StreamType == DocumentLocationType.FileSystem ? 0 : document.FileSize);
            fileUpload = OneDriveCsom.UploadFileChunk(_oneDriveConfig.AuthenticateUrl, document, source, sourceGetStream, path, Guid.NewGuid(), updatedBy, createdBy);
        }

        // Caches the uploaded file under its server-relative URL together with its list item id.
        var inm = new InternalSharePointItemImport(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
        {
            Id = fileUpload.ServerRelativeUrl,
            ListItemId = fileUpload.Id
        };

        InternalSharePointItemImportHelper.AddUpdateCache(inm);
        // The link defaults to the site's base URL plus the decoded path. A non-empty LinkingUrl
        // from the upload replaces it.
        var linkToDoc = SharePointPathHelper.GetBaseUrl(_oneDriveConfig.AuthenticateUrl) + fileUpload.DecodedUrl;
        if (!string.IsNullOrEmpty(fileUpload.LinkingUrl))
        {
            linkToDoc = fileUpload.LinkingUrl;
        }

        ItemResultsHelper.TrackDocumentsIds(ConfigurationResolver.Configuration, UserConfiguration.ImportName, document.FileName, document.OriginalUriLocation,
            linkToDoc, string.Empty, string.Empty, fileUpload.UniqueId.ToString(), document.OriginalLocation);

        // A success result that carries the document hash and the file size.
        ItemResultsHelper.ProcessResults(ConfigurationResolver.Configuration, DocumentLoader, UserStatistics,
            [
                new BatchResult(document.Id, ItemResult.RESULT_SUCCESS, SharePointConstants.UploadFileChunk, null, null, null)
                {
                    Hash = document.Hash
                }
            ],
            MessageType.Updated,
            [
                new ImportMessageBase(document.Id, document.FileSize),
            ],
            UserConfiguration.ImportName);

        // Folders are not listed, and a null list is accepted.
        if (!document.IsFolder && uploadedDocuments != null)
        {
            uploadedDocuments.Add(new UploadedDocument
            {
                DocumentUri = linkToDoc,
                FileName = document.FileName,
                IsExist = InternalSharePointItemImportHelper.TryGetFolderFileByOriginalLocationOrDocumentId(ConfigurationResolver.Configuration,
                    UserConfiguration.ImportName, _documentListUniqueId, document, out _)
            });
        }

        // Determine if permission list item import is required
        if (ShouldApplyAcls(document))
        {
            // The permission manager gets two paths. Resolution uses the full list path:
            // /sites/t/Docs, folder a and file x.txt give /sites/t/Docs/a/x.txt. Patching uses
            // only the part under the list, a/x.txt.
            var sh = _sharePointPermissionManager.ResolvePermissions(document, _documentListUniqueId, _migrationApiConfiguration.ListServerRelativePath + "/" + folderPath + "/" + fileName, false, true, _listAclItems);
            _sharePointPermissionManager.PatchPermission(sh, document, folderPath + "/" + fileName);
            _sharePointPermissionManager.ApplySharingLinkParameters(document.AclList, fileUpload.UniqueId, _documentListUniqueId, document.Id);
        }
    }

    /// <summary>
    /// defaultdoc is true for each source type whose sharing setting is not IgnoreAll, and always
    /// true for Google Drive, Google Calendar, file attachments and file uploads. teamstream adds
    /// email attachments when email sharing is not IgnoreAll. Since defaultdoc implies teamstream,
    /// both branches reduce to returning true exactly when AclList is not null and teamstream
    /// holds.
    /// </summary>
    protected bool ShouldApplyAcls(InternalDocument document)
    {
        var defaultdoc = (document.StreamType == DocumentLocationType.CloudDocument && ConfigurationResolver.Configuration.SharePointDocumentSharingType != DocumentEmailSharingType.IgnoreAll) ||
                         (document.StreamType == DocumentLocationType.FileSystem && ConfigurationResolver.Configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.IgnoreAll) ||
                         (document.StreamType == DocumentLocationType.FileSystems3 && ConfigurationResolver.Configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.IgnoreAll) ||
                         (document.StreamType == DocumentLocationType.GoogleDrive && ConfigurationResolver.Configuration.GoogleDocumentSharingType != DocumentEmailSharingType.IgnoreAll) ||
                         (document.StreamType == DocumentLocationType.Box && ConfigurationResolver.Configuration.BoxDocumentSharingType != DocumentEmailSharingType.IgnoreAll) ||
                         (document.StreamType == DocumentLocationType.DropboxCloudDrive && ConfigurationResolver.Configuration.DropboxDocumentSharingType != DocumentEmailSharingType.IgnoreAll) ||
                         (document.StreamType == DocumentLocationType.SharepointOnPremise && ConfigurationResolver.Configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.IgnoreAll) ||
                         (document.StreamType == DocumentLocationType.GoogleDrive || document.StreamType == DocumentLocationType.GoogleCalendar || document.StreamType == DocumentLocationType.FileAttachment) ||
                         document.StreamType == DocumentLocationType.FileUpload;

        //This is stream attachment type
        var teamstream = defaultdoc || (document.StreamType == DocumentLocationType.EmailAttachment &&
                         ConfigurationResolver.Configuration.DocumentEmailSharingType != DocumentEmailSharingType.IgnoreAll);

        if (document.IsFolder && document.AclList != null && defaultdoc)
        {
            return true;
        }
        else if (document.AclList != null && teamstream)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the items the destination library holds already, so that paths and list item ids are
    /// known before the import: an item not recorded yet is recorded by its path, a recorded one
    /// gets its list item id, and new list item ids continue above the highest one seen.
    /// </summary>
    protected void DocumentLibraryItems(Guid listUniqueId)
    {
        // A library missing from SiteLists falls back to the configured server-relative URL, then
        // to an empty string. The trailing slash is trimmed so the prefix match below lines up.
        SiteLists.TryGetValue(listUniqueId, out var library);
        var listServerRelativeUrl = (library?.ServerRelativeUrl ?? _oneDriveConfig.ServerRelativeUrl ?? string.Empty).TrimEnd('/');

        var args = new GetAllLibraryItemsArgs(ConfigurationResolver.Configuration, listUniqueId.ToString(), _oneDriveConfig.AuthenticateUrl)
        {
            Library = library,
            UserId = UserConfiguration.ImportName,
            Statistics = UserStatistics,
            ListServerRelativeUrl = listServerRelativeUrl,
            ProcessItem = item =>
            {
                // Items under the list URL are stored relative to it: /sites/t/Docs/a/x.txt under
                // /sites/t/Docs becomes a/x.txt. Items outside it keep their whole URL with the
                // slashes trimmed.
                var path = (item.ServerRelativeUrl ?? string.Empty).StartsWith(listServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                    ? item.ServerRelativeUrl.Substring(listServerRelativeUrl.Length).Trim('/')
                    : (item.ServerRelativeUrl ?? string.Empty).Trim('/');

                // An existing record at the same path is reused. A new record is built only when
                // none exists, and it takes its depth from the path.
                var recorded = InternalSharePointItemImportHelper.GetByPath(ConfigurationResolver.Configuration, UserConfiguration.ImportName, listUniqueId, path);
                if (recorded == null)
                {
                    recorded = new InternalSharePointItemImport(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
                    {
                        Id = item.UniqueId,
                        ListItemUniqueId = item.UniqueId,
                        Path = path,
                        ParentId = item.ParentId,
                        Name = item.Name,
                        Hash = item.Hash,
                        Depth = PathHelper.GetFolderDepth(path),
                        ListUniqueId = listUniqueId,
                        IsNewItem = false
                    };
                }

                // Both new and existing records take the library's list item id, and both are
                // written back to the cache.
                recorded.ListItemId = item.ItemId;
                InternalSharePointItemImportHelper.AddUpdateCache(recorded);

                // Keeps the highest list item id seen across all items.
                if (item.ItemId > _currentListItemId)
                {
                    _currentListItemId = item.ItemId;
                }

                return true;
            }
        };

        // Walks every file and folder of the library, calling ProcessItem for each item returned.
        OneDriveCsom.GetAllFilesFolders(args);
    }
}
