/*
 * Imports documents and folders into a SharePoint Online document library for one user or site,
 * building on SharePointOnlineServiceBase. Initialise sets up the base, then creates the path,
 * user-group and permission managers and loads the current list's items; the permission manager
 * takes the user-group manager. InitialiseLibrary switches to another library, resetting
 * permission state, the server-relative URL and the path truncator. FolderMap must be supplied
 * before ImportFolders, which walks folders with the most slashes first, reuses folders that
 * already exist, creates the rest, and records handled locations in ProcessedFoldersIds to avoid
 * repeats.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable CA1416

namespace MelveVia.Migrate.Migration.SharePoint;

public partial class SharePointOnlineService : SharePointOnlineServiceBase, ISharePointOnlineService
{
    private static readonly Logger _logger = LogManager.GetLogger(nameof(SharePointOnlineService));
    /// <summary>
    /// Import name captured at construction; InitSharePointOnline keys the path and permission
    /// managers by it.
    /// </summary>
    private readonly string _userId;
    private bool _isSitesMigration;
    private readonly bool _applyAcls;
    /// <summary>
    /// Static, so truncator assignments in SetUpLibrary are serialised across every instance.
    /// </summary>
    private static readonly object locker = new object();

    public SharePointOnlineService(UserConfiguration user, ISharePointAdminService sharePointAdminService, IOneDriveConfig oneDriveConfig, IOneDriveCsom oneDriveCsom, IOneDriveRest oneDriveRest, IConfigurationResolver configurationResolver, IGraphService graphService, IDbAccess documentLoader, IUserStatistics userStatistics
        , string unifiedGroupMicrosoftTeamUrl = null) : base(user, sharePointAdminService, oneDriveConfig, oneDriveCsom, oneDriveRest, configurationResolver, documentLoader, userStatistics, graphService, unifiedGroupMicrosoftTeamUrl)
    {
        _userId = user.ImportName;
        // A partial migration sets this to false for the life of this service.
        _applyAcls = !ConfigurationResolver.Configuration.IsPartialMigration;
    }

    public bool IsSitesMigration
    {
        get => _isSitesMigration;
        set => _isSitesMigration = value;
    }

    public void PostImport() { }


    public void CompleteUserImport() { }

    public void TestConnections()
    {
        BaseTestConnections();
    }

    public void Initialise(bool isSitesMigration, bool isGoogleSharedDrive)
    {
        base.Initialise(isSitesMigration);
        InitSharePointOnline();
    }

    private void InitSharePointOnline()
    {
        _logger.Debug("Initialise {Method}", "MakeSharePointOnlineRequests");
        // The path manager gets the current document list id and whether the user is an O365Group;
        // SetUpLibrary and FolderMap later move the list id on.
        _sharePointPathManager = new SharePointPathManager(ConfigurationResolver.Configuration, _userId, _oneDriveConfig, _documentListUniqueId, UserConfiguration.ObjectType == UserType.O365Group);
        _sharePointUserGroupManager = new MicrosoftGraphSharePointUserGroupManager(GraphService, ConfigurationResolver, OneDriveCsom, UserStatistics, UserConfiguration.ImportName);
        _sharePointUserGroupManager.SetAuthenticateUrl(_oneDriveConfig.AuthenticateUrl);
        // Built after the user-group manager because it receives that manager, so this order must
        // be kept.
        _sharePointPermissionManager = new SharePointPermissionManager(ConfigurationResolver, _oneDriveConfig, OneDriveCsom, _sharePointUserGroupManager, OneDriveRest, _userId);
        DocumentLibraryItems(_documentListUniqueId);
    }

    /// <summary>
    /// Resolves the target library through the library manager. Ordinary libraries must resolve, or
    /// the method throws; they then get their required fields checked and their items loaded.
    /// Office 365 group libraries only switch the current list.
    /// </summary>
    public void InitialiseLibrary(SharePointDocumentLibrary libraryIdTitle, bool isGoogleSharedDrive)
    {
        var importInternalSharePointList =
            _sharePointLibraryManager.SetUpLibrary(libraryIdTitle, _teamSiteDocumentLibraryTitle);

        if (!libraryIdTitle.IsOffice365Group)
        {
            if (importInternalSharePointList == null)
            {
                throw new SharePointImporterException("Did not set up library");
            }

            SetUpLibrary(importInternalSharePointList);
            _sharePointLibraryManager.CheckCreateRequiredFields(importInternalSharePointList.Id);
            DocumentLibraryItems(importInternalSharePointList.Id);
        }
        else
        {
            SetUpLibrary(importInternalSharePointList);
        }
    }

    private void SetUpLibrary(InternalSharePointList importInternalSharePointList)
    {
        // Permission state from the previous library is cleared before the list id and URL change.
        _sharePointPermissionManager.Clear();
        _logger.Debug("Resolved library id {Id}", importInternalSharePointList.Id);
        _documentListUniqueId = importInternalSharePointList.Id;

        _oneDriveConfig.ServerRelativeUrl = importInternalSharePointList.ServerRelativeUrl;

        _logger.Debug("Document library id {Id}", importInternalSharePointList.Id);
        lock (locker)
        {
            // MaxPath leaves room for the library's server-relative URL plus one separator; for
            // example, a 13-character URL gives 389 - 13 - 1 = 375.
            _truncatePath = new PathTruncator(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
            {
                MaxPath = 389 - _oneDriveConfig.ServerRelativeUrl.Length - 1
            };
        }
    }

    /// <summary>
    /// List-level ACL entries, when present, are appended to the document's own ACL list before the
    /// base import, so the call changes the document passed in.
    /// </summary>
    public void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments)
    {
        if(_listAclItems!=null)
            document.AclList.AddRange(_listAclItems);

        base.ImportFile(document, uploadedDocuments, null, null, false, true, 0);
    }

    public bool CloseBatch() => false;

    /// <summary>
    /// Must run before ImportFolders, which reads _folderMap; it also gives the path manager the
    /// map and the current list id.
    /// </summary>
    public void FolderMap(Dictionary<string, InternalDocument> folderMap)
    {
        _folderMap = folderMap;
        _sharePointPathManager.Initialise(_folderMap,_documentListUniqueId);
    }

    public void ProcessSiteMetadata(InternalSharePointListField internalSharePointListField, string fieldId)
    {
    }

    public virtual void ImportFolders()
    {
        // Orders folders by the number of slashes in their original location, most first, so
        // "/a/b/c" comes before "/a".
        var orderedFolderMaps = _folderMap.Values.OrderByDescending(v => v.OriginalLocation.Count(c => c == '/'));

        _logger.Debug("Import folders");

        RetrieveFolders(orderedFolderMaps);

        // The extra folder for items whose paths failed truncation is created once, then the flag
        // is reset.
        if (_sharePointPathManager.ShouldCreateFailedTruncateFolder)
        {
            RetrieveFolders(_sharePointPathManager.GetFailedTruncateFolder(UserConfiguration));
            _sharePointPathManager.ShouldCreateFailedTruncateFolder = false;
        }

        // Clearing the processed set lets a later call handle the same locations again.
        ProcessedFoldersIds.Clear();
    }

    /// <summary>
    /// Resolves each folder map entry to a chain of path documents and skips entries already
    /// handled. An unresolved path is reported as a failure with status 500 and a message naming
    /// the orphan folder.
    /// </summary>
    private void RetrieveFolders(IEnumerable<InternalDocument> orderedFolderMaps)
    {
        foreach (var orderedFolderMap in orderedFolderMaps)
        {
            if (ProcessedFoldersIds.Contains(orderedFolderMap.OriginalLocation)) continue;

            var sharePointPathResult = _sharePointPathManager.GetFolderPath(orderedFolderMap);

            if (sharePointPathResult == null)
            {
                ProcessResult(orderedFolderMap.Id, StatusCodes.OldStatusFailedServerError, orderedFolderMap.FileSize, 500, null, orderedFolderMap.FailedItemRetry, $"Retrieve folder error, folder will be stored in {SharePointPathManager.GetOrphanFolderName(ConfigurationResolver.Configuration, UserConfiguration)}");
                continue;
            }

            foreach (var pathDocument in sharePointPathResult.PathDocuments)
            {
                string folderPath = pathDocument.Key.Trim('/');


                if(ProcessedFoldersIds.Contains(pathDocument.Value.OriginalLocation))
                    continue;

                if (_listAclItems != null)
                    pathDocument.Value.AclList.AddRange(_listAclItems);

                // An existing folder is reused unless the path result forces migration. It is
                // marked processed, takes the document's ACLs and is cached. Its permissions are
                // resolved and, when ACLs apply, patching is enabled and a result came back,
                // patched. It is then reported as imported with size 0 and status 201.
                if (!sharePointPathResult.ForceMigration && _sharePointPathManager.TryGetFolderFileByOriginalLocation(pathDocument.Value, out InternalSharePointItemImport internalSharePointItemImport))
                {
                    ProcessedFoldersIds.Add(pathDocument.Value.OriginalLocation);

                    internalSharePointItemImport.AclList = pathDocument.Value.AclList;
                    internalSharePointItemImport.SetConfiguration(ConfigurationResolver.Configuration);

                    InternalSharePointItemImportHelper.AddUpdateCache(internalSharePointItemImport);

                    var sharedWithDetail = _sharePointPermissionManager.ResolvePermissions(pathDocument.Value, _documentListUniqueId, folderPath, ConfigurationResolver.Configuration.SharePointPatchPermissions,
                        true, _listAclItems);

                    if (ShouldApplyAcls(pathDocument.Value) && ConfigurationResolver.Configuration.SharePointPatchPermissions && sharedWithDetail != null)
                    {
                        _sharePointPermissionManager.PatchPermission(sharedWithDetail, pathDocument.Value, folderPath);
                    }

                    ProcessResult(pathDocument.Value.Id, StatusCodes.OldStatusImported, 0, 201,
                        pathDocument.Value.Hash, pathDocument.Value.FailedItemRetry);

                }
                else
                {
                    // Otherwise the folder is created and its location is marked, so later entries
                    // sharing it skip it.
                    CreateFolder(folderPath, pathDocument.Value);
                    ProcessedFoldersIds.Add(pathDocument.Value.OriginalLocation);
                }
            }
        }
    }
}
