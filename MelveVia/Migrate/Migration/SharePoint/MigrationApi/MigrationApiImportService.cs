/*
 * Imports documents and folders into a SharePoint Online document library through the migration
 * API. Each source item becomes manifest arguments: path, parent folder id, author and editor
 * principals, permission assignments, metadata and prior versions. Version content is uploaded to
 * Azure containers, and the manifests go to a builder that queues jobs. Initialise creates the
 * user-group and permission managers plus a new results processor and job progress monitor,
 * InitialiseLibrary switches the target list, and the import methods feed work in. The manifest
 * builder, job manager, progress monitor and results processor keep their own errors, which
 * ThrowIfAnyError rethrows on the calling thread. Before a library switch or the end of a run,
 * DrainPendingJobsQueue waits for queued containers and tracked jobs, then closes monitoring and
 * results processing.
 */
using MelveVia.Grpc.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using NLog;
namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

/// <summary>
///     Represents a service for migrating files and folders to SharePoint Online.
/// </summary>
public partial class MigrationApiImportService : SharePointOnlineServiceBase, ISharePointOnlineService
{
    /// <summary>
    /// Gets the current site URL in Initialise and TestConnections, and takes the blob uploads for
    /// prior document versions in ImportDocumentVersions.
    /// </summary>
    private readonly IAzureContainerManager azureContainerManager;
    /// <summary>
    /// Collects manifest entries into containers. It is wired to the job manager in
    /// ImportFoldersInternal, its container is closed through CloseBatch, and it is reset after
    /// each drain.
    /// </summary>
    private readonly IMigrationApiManifestBuilder manifestBuilder;
    /// <summary>
    /// DrainJobQueue polls this manager until IsEmpty reports no pending containers.
    /// </summary>
    private readonly IMigrationApiJobManager migrationApiJobManager;
    /// <summary>
    /// The constructor does not set this. InitialiseInternal disposes any previous instance and
    /// creates a new one, so Initialise must run before any path that drains or checks errors.
    /// </summary>
    private IMigrationProgressMonitor jobProgressMonitor;
    /// <summary>
    /// Created in InitialiseInternal before the progress monitor, which is built around it. It is
    /// disposed and replaced together with the monitor.
    /// </summary>
    private IMigrationApiResultsProcessor resultsProcessor;

    private static readonly Logger Logger = LogManager.GetLogger("MigrationAPI");

    /// <summary>
    /// Interval between "still waiting" warnings in DrainJobQueue. Reaching it only logs and moves
    /// the deadline; it never ends the wait.
    /// </summary>
    private static readonly TimeSpan TrackedJobTimeout = TimeSpan.FromMinutes(2);

    /// <summary>
    ///     Converts a <see cref="DateTime" /> to an unspecified <see cref="DateTimeKind" /> ensuring datetime validity.
    /// </summary>
    /// <param name="localOrUnspecifiedDateTime">The source <see cref="DateTime" />.</param>
    /// <returns>A <see cref="DateTime" /> struct with a <see cref="DateTimeKind" /> of unspecified.</returns>
    private static DateTime AsUnspecifiedKind(DateTime localOrUnspecifiedDateTime)
    {
        // Local values are shifted to UTC first, so the stored clock reading is UTC; a Local 10:00
        // on a UTC+2 machine becomes 08:00. Utc and Unspecified values keep their clock reading
        // and only lose their kind.
        var convertedTime = localOrUnspecifiedDateTime.Kind == DateTimeKind.Local
            ? localOrUnspecifiedDateTime.ToUniversalTime()
            : localOrUnspecifiedDateTime;
        return DateTime.SpecifyKind(convertedTime, DateTimeKind.Unspecified);
    }

    public MigrationApiImportService(
        UserConfiguration user,
        ISharePointAdminService sharePointAdminService,
        IOneDriveConfig oneDriveConfig,
        IOneDriveCsom oneDriveCsom,
        IOneDriveRest oneDriveRest,
        IConfigurationResolver configurationResolver,
        IGraphService graphService,
        IDbAccess documentLoader,
        IUserStatistics userStatistics,
        IAzureContainerManager azureContainerManager,
        IMigrationApiManifestBuilder manifestBuilder,
        IMigrationApiJobManager migrationApiJobManager,
        string unifiedGroupMicrosoftTeamUrl = null) : base(user, sharePointAdminService, oneDriveConfig, oneDriveCsom,
        oneDriveRest, configurationResolver, documentLoader, userStatistics, graphService,
        unifiedGroupMicrosoftTeamUrl)
    {
        // Only the three migration API collaborators are checked here. The other arguments go to
        // the base constructor, and the progress monitor and results processor are created later
        // in InitialiseInternal.
        ThrowIf.Argument.IsNull(azureContainerManager, nameof(azureContainerManager));
        ThrowIf.Argument.IsNull(manifestBuilder, nameof(manifestBuilder));
        ThrowIf.Argument.IsNull(migrationApiJobManager, nameof(migrationApiJobManager));

        this.azureContainerManager = azureContainerManager;
        this.manifestBuilder = manifestBuilder;
        this.migrationApiJobManager = migrationApiJobManager;
    }

    public void ProcessSiteMetadata(InternalSharePointListField internalSharePointListField, string fieldId)
    {
        ThrowIf.Argument.IsNull(internalSharePointListField, nameof(internalSharePointListField));
        ThrowIf.Argument.IsEmpty(fieldId, "fieldId");

        // The list is matched on its SourceListId. When no site list matches, the field is skipped
        // without error and nothing is created.
        var internalSharePointList =
            SiteLists.Values.FirstOrDefault(list => list.SourceListId == fieldId);
        if (internalSharePointList != null)
        {
            _sharePointLibraryManager.CheckCreateCustomField(internalSharePointList.Id, internalSharePointListField);
        }
    }

    public void FolderMap(Dictionary<string, InternalDocument> folderMap)
    {
        FolderMapInternal(folderMap);
    }

    public void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments)
    {
        // The list-level ACL entries are appended to the document's own AclList before import, so
        // they join the document's permission data.
        if (_listAclItems != null)
        {
            document.AclList.AddRange(_listAclItems);
        }

        // No stream getter is passed on this path, and the retry count starts at zero.
        ImportFileInternal(document, uploadedDocuments, null, false, true, 0);
    }

    public bool CloseBatch()
    {
        // Returns the builder's result for closing the current container unchanged.
        return manifestBuilder.CloseContainer();
    }

    public void ImportFile(
        InternalDocument document,
        List<UploadedDocument> uploadedDocuments,
        DisposableStreamGetter streamGetter,
        GetRefreshedSourceFileHash refreshFileHash,
        bool isManagedBatch = false,
        bool throwException = false,
        int fileHashRetry = 0)
    {
        // The list-level entries are added only on the first attempt. If the same document object
        // comes back with a non-zero fileHashRetry, AddRange would otherwise append the same
        // entries a second time.
        if (_listAclItems != null && fileHashRetry == 0)
        {
            document.AclList.AddRange(_listAclItems);
        }

        ImportFileInternal(document, uploadedDocuments, streamGetter, isManagedBatch, false, fileHashRetry);
    }

    public void ImportFolders()
    {
        ImportFoldersInternal();
    }

    public void Initialise(bool isSitesMigration, bool isGoogleSharedDrive)
    {
        // base.Initialise runs first. The site URL is then read from _migrationApiConfiguration
        // for the container manager, and InitialiseInternal builds the managers, the monitor and
        // the results processor.
        base.Initialise(isSitesMigration);
        azureContainerManager.SetCurrentSite(_migrationApiConfiguration.SiteUrl);
        InitialiseInternal();
    }

    public new void InitialiseLibrary(SharePointDocumentLibrary libraryIdTitle, bool isGoogleSharedDrive)
    {
        // Declared with new, so it hides the base member of the same name; a call through a
        // base-class reference does not reach this method.
        InitialiseLibraryInternal(libraryIdTitle);
    }

    public void PostImport()
    {
        PostImportInternal();
    }

    public void CompleteUserImport()
    {
        CompleteUserImportInternal();
    }

    public void TestConnections()
    {
        // The site URL returned by BaseTestConnections scopes the container manager. A
        // create-or-refresh of the containers is followed by their deletion.
        var siteUrl = BaseTestConnections();
        azureContainerManager.SetCurrentSite(siteUrl);
        
        azureContainerManager.CreateRefreshContainers();
        azureContainerManager.DeleteContainers();
    }

    /// <summary>
    /// Virtual, so a subclass can change the record stored for a folder. The ACL list comes from
    /// the folder-map entry, while name, title, description and original URI come from the document
    /// argument. IsNewItem is true only when no existing record was passed.
    /// </summary>
    protected virtual InternalSharePointItemImport GetFolderInternalSharePointItemImport(
        ManifestArguments folderArgs,
        KeyValuePair<string, InternalDocument> pathAndInternalDocument,
        InternalSharePointItemImport existingItem,
        InternalDocument document)
    {
        return new InternalSharePointItemImport(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
        {
            Id = folderArgs.Id,
            ListItemUniqueId = folderArgs.ListItemUniqueId,
            DocumentOriginalLocation = folderArgs.OriginalLocation,
            Hash = folderArgs.SourceFileHash,
            Path = folderArgs.Path,
            ParentId = folderArgs.ParentFolderId,
            Depth = PathHelper.GetFolderDepth(folderArgs.Path),
            Size = folderArgs.FileSize,
            IsOriginalLocation = true,
            AclList = pathAndInternalDocument.Value.AclList,
            ListUniqueId = _documentListUniqueId,
            ListItemId = folderArgs.ListItemId,
            IsNewItem = existingItem == null,
            DocumentOriginalUriLocation = document.OriginalUriLocation,
            Name = document.FileName,
            IncrementItemStats = document.IncrementItemStats,
            Description = document.Description,
            Title = document.Title
        };
    }

    private static DeploymentRoles BuildRoleDefinitionBindingsFromAssignments(List<DeploymentAssignmentExtended> rootAssignments)
    {
        // Keeps each role id once, in the order first seen, and drops ids that
        // RoleDefinitions.DeploymentRoles does not contain. Assignments with role ids A, A, B,
        // where B is unknown, give a single role A. An empty input yields an empty Role array, not
        // null.
        var roleBindings = new List<DeploymentRole>();
        foreach (var assignment in rootAssignments)
        {
            // Skip if role ID is invalid or duplicate
            if (!RoleDefinitions.DeploymentRoles.ContainsKey(assignment.RoleId) || !roleBindings.All(rb => rb.RoleId != assignment.RoleId))
            {
                // The All(...) test is false as soon as one binding already has this role id, so
                // the negation skips duplicates.
                continue;
            }

            roleBindings.Add(RoleDefinitions.DeploymentRoles[assignment.RoleId]);
        }

        return new DeploymentRoles { Role = roleBindings.ToArray() };
    }

    private void CalculateRoleDefinitionsAndAssignments(InternalDocument document, string pathPrefix,
        out DeploymentRoles roleBindingsExtended,
        out List<DeploymentAssignmentExtended> childAssignments,
        out List<DeploymentAssignmentExtended> parentAssignments)
    {
        // The early exits differ for callers. Here the bindings are null but both assignment lists
        // are empty; an unresolved permission set or an inherited library parent returns null for
        // all three.
        if (!ShouldApplyAcls(document))
        {
            roleBindingsExtended = null;
            childAssignments = [];
            parentAssignments = [];
            return;
        }

        // The path prefix and the list-level ACL items go to the permission manager. A null result
        // means there is no assignment data at all.
        var sharedWithDetail = _sharePointPermissionManager.ResolvePermissions(
            document, _documentListUniqueId, pathPrefix, false, false, _listAclItems);
        if (sharedWithDetail == null)
        {
            childAssignments = null;
            roleBindingsExtended = null;
            parentAssignments = null;
            return;
        }

        childAssignments = new List<DeploymentAssignmentExtended>();
        parentAssignments = new List<DeploymentAssignmentExtended>();

        // One parent assignment is made per role per ACL item, so an item with two roles yields
        // two entries with the same principal fields. Parent entries are flagged not to show in
        // Shared With Me.
        foreach (var aclItem in sharedWithDetail.AclItemsParent)
        {
            foreach (var roleName in aclItem.RoleDef)
            {
                parentAssignments.Add(new DeploymentAssignmentExtended
                {
                    PrincipalId = aclItem.UserGroupDetailed.PrincipalId,
                    RoleId = ((int)roleName).ToString(),
                    Email = aclItem.UserGroupDetailed.Email,
                    DisplayName = aclItem.UserGroupDetailed.DisplayName,
                    UniqueId = aclItem.UserGroupDetailed.UniqueId,
                    Scope = aclItem.UserGroupDetailed.Scope,
                    Login = aclItem.UserGroupDetailed.Login,
                    ShowInSharedWithMe = false
                });
            }
        }

        // Child assignments are built the same way but flagged ShowInSharedWithMe true.
        foreach (var aclItem in sharedWithDetail.AclItems)
        {
            foreach (var roleName in aclItem.RoleDef)
            {
                childAssignments.Add(new DeploymentAssignmentExtended
                {
                    PrincipalId = aclItem.UserGroupDetailed.PrincipalId,
                    RoleId = ((int)roleName).ToString(),
                    Email = aclItem.UserGroupDetailed.Email,
                    DisplayName = aclItem.UserGroupDetailed.DisplayName,
                    UniqueId = aclItem.UserGroupDetailed.UniqueId,
                    Scope = aclItem.UserGroupDetailed.Scope,
                    Login = aclItem.UserGroupDetailed.Login,
                    ShowInSharedWithMe = true
                });
            }
        }

        // MigrationAPI does not allow us to set:
        //   -the library to have unique permissions when the document is not unique and has no parent folder assignments
        //   -accidentally inherit non-unique library permissions onto an item instead of inheriting unique library permissions
        // This case results in inheriting permissions and subsequent 400 errors when setting unique permissions
        if (sharedWithDetail.IsParentDocumentLibrrary && sharedWithDetail.IsInherited)
        {
            childAssignments = null;
            roleBindingsExtended = null;
            parentAssignments = null;
            return;
        }

        // Add both for root and empty list, add children only for all list - leave parent empty
        if (document.ParentFolders.Contains("/") && sharedWithDetail.AclItems.Any())
        {
            // Taken together, parent entries are merged only when AclItems is non-empty and either
            // ParentFolders contains "/" or AclItemsParent is non-empty. They are appended after
            // the child entries, so child entries stay first. With no child items the child list
            // stays empty and the parent list is returned separately.
            childAssignments.AddRange(parentAssignments);
        }

        // Add both for list, leave children empty for empty list
        else if (sharedWithDetail.AclItems.Any() && sharedWithDetail.AclItemsParent.Any())
        {
            childAssignments.AddRange(parentAssignments);
        }

        // Bindings come only from the child list. Roles that occur only in parent assignments are
        // bound only when the merge above happened; roles shared by both appear once.
        roleBindingsExtended = BuildRoleDefinitionBindingsFromAssignments(childAssignments);
    }

    /// <summary>
    /// This does not block. It rethrows the first recorded error from each
    /// worker, in the order job manager, manifest builder, results processor, then progress
    /// monitor.
    /// </summary>
    private void ThrowIfAnyError()
    {
        migrationApiJobManager.ThrowIfError();
        manifestBuilder.ThrowIfError();
        resultsProcessor.ThrowIfError();
        jobProgressMonitor.ThrowIfError();
    }

    private void DrainPendingJobsQueue()
    {
        // close queue
        manifestBuilder.Close(ThrowIfAnyError);
        migrationApiJobManager.Close(ThrowIfAnyError);

        // save current status
        var currentStatus = UserStatistics.Status;
        var currentState = UserStatistics.GetCurrentState();

        try
        {
            DrainAndCloseQueues(
                drainToEmpty: DrainJobQueue,
                monitor: jobProgressMonitor,
                resultsProcessor: resultsProcessor,
                checkExceptions: ThrowIfAnyError,
                trackedJobsTimeout: TimeSpan.FromSeconds(30));
        }
        finally
        {
            // restore current status
            UserStatistics.UpdateStatus(currentStatus, currentState);
        }
    }

    private void DrainJobQueue()
    {
        // Polls every 10 seconds until the job manager reports no pending containers. Each pass
        // rechecks worker errors, so a failed worker ends the wait with its exception instead of
        // looping.
        var drainStart = DateTime.UtcNow;
        var nextTimeoutWarningAt = drainStart + TrackedJobTimeout;

        while (!migrationApiJobManager.IsEmpty(out var pendingContainers))
        {
            Logger.Debug("DrainJobQueue: pending container(s), waiting {0}...", pendingContainers);

            UserStatistics.UpdateStatus($"Importing: Draining job queue, pending container(s) to be provisioned {pendingContainers}...", UserStatistics.GetCurrentState());

            // The warning fires on the first poll at or after the deadline and sets the next
            // deadline two minutes after that moment. With 10-second polls, warnings come roughly
            // two, four and six minutes into the drain.
            if (DateTime.UtcNow >= nextTimeoutWarningAt)
            {
                var pendingIds = migrationApiJobManager.GetPendingJobIds();
                Logger.Warn(
                    "DrainJobQueue: still waiting after {0} remaining pending container(s), job id(s): {1}. This may indicate orphaned jobs, that the service should eventually timeout.",
                    pendingContainers,
                    (DateTime.UtcNow - drainStart).TotalMinutes,
                    string.Join(", ", pendingIds));
                nextTimeoutWarningAt = DateTime.UtcNow + TrackedJobTimeout;
            }

            ThrowIfAnyError();
            // A thread joining itself cannot complete, so Join with a timeout acts here as a
            // 10-second sleep of the calling thread.
            Thread.CurrentThread.Join(10000);
        }
    }

    /// <summary>
    /// Drains container and monitoring queues in the correct order before closing.
    /// 1. Drains container queue (waits for containers to be provisioned and queued for monitoring)
    /// 2. Waits for all tracked jobs to complete (from operation start to job completion)
    /// 3. Drains results processing queue (waits for results to be downloaded and processed)
    /// 
    /// Note: Jobs are tracked from operation start because jobs can become queryable
    /// much earlier than container provisioning notifications on the job queue.
    /// </summary>
    /// <param name="drainToEmpty">Action to drain tasks until it is empty.</param>
    /// <param name="monitor">The job progress monitor to use.</param>
    /// <param name="resultsProcessor">The results processor to drain.</param>
    /// <param name="checkExceptions">Action to check for exceptions. Will be performed along with drain and close actions.</param>
    public static void DrainAndCloseQueues(Action drainToEmpty, IMigrationProgressMonitor monitor, IMigrationApiResultsProcessor resultsProcessor, Action checkExceptions, TimeSpan trackedJobsTimeout)
    {
        // trackedJobsTimeout is a value type and is not checked. An expired wait only logs the
        // tracked job ids.
        ThrowIf.Argument.IsNull(drainToEmpty, nameof(drainToEmpty));
        ThrowIf.Argument.IsNull(monitor, nameof(monitor));
        ThrowIf.Argument.IsNull(resultsProcessor, nameof(resultsProcessor));
        ThrowIf.Argument.IsNull(checkExceptions, nameof(checkExceptions));

        try
        {
            // Step 1: Wait for all containers to be provisioned and queued for monitoring
            // Step 2: Wait for all tracked jobs to complete
            drainToEmpty();

            // A false result is treated as orphaned jobs: their ids are logged and the method goes
            // on to the cleanup instead of failing.
            if (!monitor.WaitForTrackedJobsToComplete(trackedJobsTimeout))
            {
                var trackedJobIds = monitor.GetTrackedJobIds();
                Logger.Warn("Orphaned jobs: {0}", string.Join(", ", trackedJobIds));
            }
        }
        finally
        {
            // Step 3: Drain results processing queue (wait for results to be downloaded and processed)
            // Cancel monitoring after all jobs complete
            try
            {
                // Each cleanup call has its own try, so a failure to cancel monitoring still lets
                // the results processor close. Cleanup errors are logged, not thrown, so they
                // cannot replace an exception already leaving the try block.
                monitor.CancelMonitoring();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error during job progress monitor closure: {0}", e.Message);
            }

            try
            {
                // The callback passed is a no-op, so no error check runs during this close; worker
                // errors are left for checkExceptions.
                resultsProcessor.Close(static () => { });
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error during results processing queue draining: {0}", e.Message);
            }
        }

        // This runs only when the try block finished without throwing. An exception from
        // drainToEmpty or from the wait propagates after the finally block and skips this check.
        checkExceptions();
    }

    private (string, string) GetDocumentAuthorAndEditor(InternalDocument document)
    {
        // Returns (editor, author) in that order, so callers read Item1 as the editor and Item2 as
        // the author.
        var author = document.CreatedBy;
        var editor = document.LastModifiedBy;

        // A missing name falls back to an address built from the import name and the configured
        // domain.
        if (string.IsNullOrEmpty(author))
        {
            author = MelveVia.Migrate.Common.AsUserEmailHelper.ImportExportAsEmailAddress(UserConfiguration.ImportName,
                ConfigurationResolver.Domain, isTeamSite: _oneDriveConfig.IsTeamSite);
        }

        if (string.IsNullOrEmpty(editor))
        {
            editor = MelveVia.Migrate.Common.AsUserEmailHelper.ImportExportAsEmailAddress(UserConfiguration.ImportName,
                ConfigurationResolver.Domain, isTeamSite: _oneDriveConfig.IsTeamSite);
        }

        // A name that is not a valid email, or that contains "/" on a team site, is replaced by
        // the admin user name. The check also covers the fallback address from above, so an empty
        // author whose built address fails validation ends up as the admin user.
        if (!StringUtil.IsValidEmail(author) || _oneDriveConfig.IsTeamSite && author.Contains("/"))
        {
            author = ConfigurationResolver.AdminUserName;
        }

        if (!StringUtil.IsValidEmail(editor) || _oneDriveConfig.IsTeamSite && editor.Contains("/"))
        {
            editor = ConfigurationResolver.AdminUserName;
        }

        return (editor, author);
    }

    private void FolderMapInternal( Dictionary<string, InternalDocument> folderMap)
    {
        // The map is kept so InitialiseLibraryInternal can hand it to the path manager again after
        // a library switch. The path manager is tied to the current list id.
        _folderMap = folderMap;
        _sharePointPathManager.Initialise(_folderMap,
            _documentListUniqueId);
    }

    private InternalSharePointItemImport GetDocumentInternalSharePointItemImport(
        InternalDocument document,
        ManifestArguments manifestArguments)
    {
        var existingInternalDocument = document;

        // IsNewItem is always true here, unlike the folder record, which checks for an existing
        // item.
        var importDocument = new InternalSharePointItemImport(ConfigurationResolver.Configuration,
            UserConfiguration.ImportName)
        {
            Id = manifestArguments.Id,
            ListItemUniqueId = manifestArguments.ListItemUniqueId,
            DocumentOriginalLocation = manifestArguments.OriginalLocation,
            Hash = manifestArguments.SourceFileHash,
            Path = manifestArguments.Path,
            ParentId = manifestArguments.ParentFolderId,
            Depth = PathHelper.GetFolderDepth(manifestArguments.Path),
            Size = manifestArguments.FileSize,
            IsOriginalLocation = true,
            ListUniqueId = _documentListUniqueId,
            AclList = existingInternalDocument.AclList,
            ListItemId = manifestArguments.ListItemId,
            IsNewItem = true,
            DocumentOriginalUriLocation = existingInternalDocument.OriginalUriLocation,
            Name = existingInternalDocument.FileName,
            Title = existingInternalDocument.Title,
            IncrementItemStats = existingInternalDocument.IncrementItemStats,
            Description = existingInternalDocument.Description
        };

        // Without versions the record carries only the current file.
        if (manifestArguments.Versions is null || !manifestArguments.Versions.Any())
        {
            return importDocument;
        }

        // The current version label is skipped because Versions may also hold the current version.
        // Each remaining version gets an id of the form ListItemUniqueId + ".v" + label: unique id
        // U with versions 1.0 and 2.0, current 2.0, gives the single entry U.v1.0.
        foreach (var version in manifestArguments.Versions.Where(x => !x.Version.Equals(existingInternalDocument.Version.VersionLabel)))
        {
            importDocument.Versions.Add(new FileVersionImport
            {
                Id = manifestArguments.ListItemUniqueId + ".v" + version.Version,
                Size = version.FileSize
            });
        }

        return importDocument;
    }

    /// <summary>
    /// Set out parameters for document. 
    /// </summary>
    private ManifestArguments BuildDocumentManifestArguments(
        InternalDocument document,
        InternalSharePointItemImport existingItem,
        SharePointPathManagerFileOutput manifestOutput,
        string id)
    {
        // Author and editor are resolved to principals. When an out value is null, the matching
        // Author or ModifiedBy field below is left null.
        var authorEditor = GetDocumentAuthorAndEditor(document);
        var editor = authorEditor.Item1;
        var author = authorEditor.Item2;
        _sharePointUserGroupManager.TryGetAddUserGroup(author, StringConstant.c_pagePermissionsLoginNamePrefix,
            out var authorUserGroupDetailed, isPeoplePickerRequired: false);
        _sharePointUserGroupManager.TryGetAddUserGroup(editor, StringConstant.c_pagePermissionsLoginNamePrefix,
            out var editorUserGroupDetailed, isPeoplePickerRequired: false);

        // An existing record keeps its list item unique id and list item id, so a re-import
        // addresses the same item. A new item gets a fresh GUID.
        var listItemUniqueId = existingItem?.ListItemUniqueId ?? Guid.NewGuid().ToString();

        // The permission path is the folder path after EnsureStartsWithSlash, then "/" and the
        // file name. With an empty folder path it is just "/" plus the file name.
        CalculateRoleDefinitionsAndAssignments(document, (!string.IsNullOrEmpty(manifestOutput.FolderPath) ? manifestOutput.FolderPath.EnsureStartsWithSlash() : string.Empty) + "/" +  manifestOutput.FileName, out var roleDefinitionsExtended,
            out var deploymentAssignmentsExtended, out var parentDeploymentAssignmentsExtended);

        var manifestArguments = new ManifestArguments
        {
            Id = id,
            ListItemUniqueId = listItemUniqueId,
            Path = manifestOutput.FolderPath +
                   (!string.IsNullOrEmpty(manifestOutput.FolderPath) ? "/" : string.Empty) +
                   manifestOutput.FileName,
            TimeCreated = AsUnspecifiedKind(document.Created),
            TimeLastModified = AsUnspecifiedKind(document.LastModified),
            Author = authorUserGroupDetailed == null
                ? null
                : new DeploymentAssignmentExtended
                {
                    PrincipalId = authorUserGroupDetailed.PrincipalId,
                    Email = authorUserGroupDetailed.Email,
                    DisplayName = authorUserGroupDetailed.DisplayName,
                    UniqueId = authorUserGroupDetailed.UniqueId,
                    Scope = authorUserGroupDetailed.Scope,
                    Login = authorUserGroupDetailed.Login
                },

            ModifiedBy = editorUserGroupDetailed == null
                ? null
                : new DeploymentAssignmentExtended
                {
                    PrincipalId = editorUserGroupDetailed.PrincipalId,
                    Email = editorUserGroupDetailed.Email,
                    DisplayName = editorUserGroupDetailed.DisplayName,
                    UniqueId = editorUserGroupDetailed.UniqueId,
                    Scope = editorUserGroupDetailed.Scope,
                    Login = editorUserGroupDetailed.Login
                },
            ParentFolderId = manifestOutput.ParentFolderUniqueId.Equals("/")
                ? _migrationApiConfiguration.RootFolderId.ToString()
                : manifestOutput.ParentFolderUniqueId,
            DeploymentAssignments = deploymentAssignmentsExtended,
            ParentDeploymentAssignments = parentDeploymentAssignmentsExtended,
            OriginalLocation = document.OriginalLocation,
            SourceFileHash = document.Hash,
            SpObjectType = SPObjectType.SPFile,
            AzureId = id,
            DeploymentRoles = roleDefinitionsExtended,
            ListItemId = existingItem?.ListItemId ?? Interlocked.Increment(ref _currentListItemId),
            Description = document.Description.ValidDescription(),
            Title = BuildDocumentTitle(document.Title, manifestOutput!.FileName),
            Name = manifestOutput.FileName,
            Metadata = BuildDocumentMetadata(document),
            Version = document.Version.VersionLabel,
            FileSize = document.FileSize,
            InitializationVector = document.InitializationVector,
            CheckInComment = document.CheckInComment,
            Md5Hash = document.DestinationContentHash
        };

        return manifestArguments;
    }

    private ManifestArguments BuildFolderManifestArguments(string path, KeyValuePair<string, InternalDocument> pathAndInternalDocument, InternalSharePointItemImport internalSharePointItemImport)
    {
        // For path a/b/c the parent path is a/b and the name is c. A single-segment path gives an
        // empty parent path, and a path with no segments throws.
        var segments = PathHelper.GetPathSegments(path);
        if (!ArrayUtils.HasElements(segments))
        {
            throw new SharePointImporterException("Error getting parent folder path.");
        }

        var parentPath = string.Join(@"/", segments.Take(segments.Length - 1));
        var name = segments.Last();

        // The parent id comes from the stored import record for the parent path. When no record is
        // stored, ParentFolderId falls back to the configured root folder id.
        var unique = InternalSharePointItemImportHelper
            .GetByPath(ConfigurationResolver.Configuration, UserConfiguration.ImportName,
                _documentListUniqueId, parentPath)?.Id;

        var authorEditor = GetDocumentAuthorAndEditor(pathAndInternalDocument.Value);
        // The local names are crossed relative to the tuple, where Item1 is the editor, and
        // crossed again in the two lookups below. As a result authorUserGroupDetailed comes from
        // the creator and editorUserGroupDetailed from the last modifier, as in the document
        // builder.
        var editor = authorEditor.Item2;
        var author = authorEditor.Item1;
        _sharePointUserGroupManager.TryGetAddUserGroup(editor, StringConstant.c_pagePermissionsLoginNamePrefix,
            out var authorUserGroupDetailed, isPeoplePickerRequired: false);
        _sharePointUserGroupManager.TryGetAddUserGroup(author, StringConstant.c_pagePermissionsLoginNamePrefix,
            out var editorUserGroupDetailed, isPeoplePickerRequired: false);

        CalculateRoleDefinitionsAndAssignments(pathAndInternalDocument.Value, path, out var roleDefinitionsExtended,
            out var deploymentAssignmentsExtended, out var parentDeploymentAssignmentsExtended);

        return new ManifestArguments
        {
            Id = internalSharePointItemImport?.Id ?? Guid.NewGuid().ToString(),
            ListItemUniqueId = !string.IsNullOrEmpty(internalSharePointItemImport?.ListItemUniqueId)
                ? internalSharePointItemImport.ListItemUniqueId
                : Guid.NewGuid().ToString(),
            Path = path,
            TimeCreated = AsUnspecifiedKind(pathAndInternalDocument.Value.Created),
            TimeLastModified = AsUnspecifiedKind(pathAndInternalDocument.Value.LastModified),
            Name = name,
            Author = authorUserGroupDetailed == null
                ? null
                : new DeploymentAssignmentExtended
                {
                    PrincipalId = authorUserGroupDetailed.PrincipalId,
                    Email = authorUserGroupDetailed.Email,
                    DisplayName = authorUserGroupDetailed.DisplayName,
                    UniqueId = authorUserGroupDetailed.UniqueId,
                    Scope = authorUserGroupDetailed.Scope,
                    Login = authorUserGroupDetailed.Login
                },
            
            ModifiedBy = editorUserGroupDetailed == null
                ? null
                : new DeploymentAssignmentExtended
                {
                    PrincipalId = editorUserGroupDetailed.PrincipalId,
                    Email = editorUserGroupDetailed.Email,
                    DisplayName = editorUserGroupDetailed.DisplayName,
                    UniqueId = editorUserGroupDetailed.UniqueId,
                    Scope = editorUserGroupDetailed.Scope,
                    Login = editorUserGroupDetailed.Login
                },
            DeploymentAssignments = deploymentAssignmentsExtended,
            ParentDeploymentAssignments = parentDeploymentAssignmentsExtended,
            OriginalLocation = pathAndInternalDocument.Value.OriginalLocation,
            SourceFileHash = pathAndInternalDocument.Value.Hash,
            SpObjectType = SPObjectType.SPFolder,
            ParentFolderId = unique ?? _migrationApiConfiguration.RootFolderId.ToString(),
            DeploymentRoles = roleDefinitionsExtended,
            ListItemId = internalSharePointItemImport?.ListItemId ?? Interlocked.Increment(ref _currentListItemId),
            IsFolder = true,
            Description = pathAndInternalDocument.Value.Description.ValidDescription(),
            Title = BuildDocumentTitle(pathAndInternalDocument.Value.Title ?? string.Empty, name),
            Metadata = BuildDocumentMetadata(pathAndInternalDocument.Value)
        };
    }

    /// <remark>
    /// Title is taken from the document title for OneNote migrations and from
    /// the file name otherwise, and is escaped for XML.
    /// </remark>
    private string BuildDocumentTitle(
        string title,
        string fileName)
    {
        // Invalid XML characters are removed before escaping, so A&B becomes A&amp;B. The folder
        // caller passes an empty string for a null title, which gives an empty OneNote title.
        var escapedTitle = SecurityElement.Escape(
            StringUtil.RemoveInvalidXmlChars(
                ConfigurationResolver.Configuration.MigrationPlatform == MigrationPlatformExport.OneNote ? title : fileName));

        return escapedTitle;
    }

    private Dictionary<string, object> BuildDocumentMetadata(InternalDocument document)
    {
        // Only keys the library manager knows as field names are copied; all other metadata is
        // dropped.
        var metadata = new Dictionary<string, object>();

        foreach (var item in document.Metadata)
        {
            if (!_sharePointLibraryManager.FieldNameType.ContainsKey(item.Key))
            {
                continue;
            }

            // A field registered with a null type counts as an empty type, so its value is copied
            // without conversion.
            var fieldType = _sharePointLibraryManager.FieldNameType[item.Key] ?? string.Empty;
            // If the key is already present, the first value stays.
            if (!metadata.ContainsKey(item.Key))
            {
                metadata.Add(item.Key, item.Value);
            }

            // DateTime field values that DateTime.TryParse accepts under the current culture are
            // rewritten in a fixed year-month-day, 24-hour form. Values that do not parse are left
            // as they are.
            if ("DateTime".Equals(fieldType))
            {
                var value = metadata[item.Key];

                if (value != null && DateTime.TryParse(value.ToString(), out var dateTime))
                {
                    metadata[item.Key] = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
        }

        // OneNote notebook folders get a fixed content type id unless the metadata already sets
        // one.
        if (document.IsFolder && document.IsOneNoteNotebook && !metadata.ContainsKey("ContentTypeId"))
        {
            metadata.Add("ContentTypeId", "0x01200200F8");
        }

        return metadata;
    }
    private void LogDocumentFailures(InternalDocument document, Exception exception)
    {
        // The stored documents that share this original location are treated as this document's
        // versions. With none, only the document itself is reported.
        var internalDocuments = GetVersionDocuments(document.OriginalLocation);
        if (!internalDocuments.Any())
        {
            ProcessResult(document.Id, exception.GetBaseException().Message, document.FileSize, 500, null,
                document.FailedItemRetry, $"File name: {document.FileName}");
            return;
        }

        // When the failing version is among them, that version gets the real error. Every other
        // version and the main document get a generic version-failure reason, and the main
        // document takes the failing version's FailedItemRetry.
        var v = exception as SharePointVersionException;
        if (v != null)
        {
            if (internalDocuments.TryGetValue(v.DocumentId, out var versionDoc))
            {
                ProcessResult(versionDoc.Id, exception.GetBaseException().Message, versionDoc.FileSize, 500,
                    null, null, $"File name: {versionDoc.FileName}");
                var failureReason = $"Failed to upload file version {versionDoc.Version?.VersionLabel} for document: ";

                foreach (var internalDocument in internalDocuments.Where(x => x.Key != v.DocumentId))
                {
                    ProcessResult(internalDocument.Value.Id, failureReason, internalDocument.Value.FileSize, 500,
                        null, null, $"File name: {internalDocument.Value.FileName}");
                }

                ProcessResult(document.Id, failureReason, document.FileSize, 500, null, versionDoc.FailedItemRetry,
                    $"File name: {document.FileName}");
                return;
            }
        }

        // Any other failure, or a version exception whose id is not in the set, reports the real
        // error on the main document. Every stored version gets the generic reason naming the main
        // document's version label; all entries use status 500.
        ProcessResult(document.Id, exception.GetBaseException().Message, document.FileSize, 500, null,
            document.FailedItemRetry, $"File name: {document.FileName}");

        var docFailureReason = $"Failed to upload file version {document.Version.VersionLabel} for document: ";

        foreach (var internalDocument in internalDocuments)
        {
            ProcessResult(internalDocument.Value.Id, docFailureReason, internalDocument.Value.FileSize, 500, null,
                null, $"File name: {internalDocument.Value.FileName}");
        }
    }
    private void ImportDocumentVersions(InternalDocument document,
        DisposableStreamGetter streamGetter,
        IProvisionedMigrationContainersInfo provisionedContainer,
        ManifestArguments manifestArguments,
        SharePointPathManagerFileOutput folderPathInformation)
    {
        // Nothing is added when there are no stored versions or the current label does not parse
        // as a System.Version. For example 1.0 parses while 1 does not, since Version needs at
        // least major and minor parts.
        var internalDocuments = GetVersionDocuments(document.OriginalLocation);
        if (internalDocuments == null)
        {
            return;
        }

        if (!internalDocuments.Any())
        {
            return;
        }

        // Parse the current document version label
        if (!Version.TryParse(manifestArguments.Version, out _))
        {
            return;
        }

        var versions = new List<ManifestArgumentsVersion>();
        try
        {
            // The current version reuses the main manifest's id, AzureId and list item id, so it
            // points at the same content as the main entry.
            versions.Add(new ManifestArgumentsVersion
            {
                Id = manifestArguments.Id,
                ListItemUniqueId = manifestArguments.ListItemUniqueId,
                Path = manifestArguments.Path,
                TimeCreated = AsUnspecifiedKind(document.Created),
                TimeLastModified = AsUnspecifiedKind(document.LastModified),
                Author = manifestArguments.Author,
                ModifiedBy = manifestArguments.ModifiedBy,
                ParentFolderId = folderPathInformation.ParentFolderUniqueId.Equals("/")
                    ? _migrationApiConfiguration.RootFolderId.ToString()
                    : folderPathInformation.ParentFolderUniqueId,
                AzureId = manifestArguments.AzureId,
                ListItemId = manifestArguments.ListItemId,
                Name = folderPathInformation.FileName,
                Version = manifestArguments.Version,
                CheckInComment = manifestArguments.CheckInComment,
                FileSize = manifestArguments.FileSize,
                InitializationVector = manifestArguments.InitializationVector
            });
        }
        catch (Exception exception)
        {
            // Wrapping the error with the document id lets LogDocumentFailures tell which version
            // failed.
            throw new SharePointVersionException(
                document.Id, 
                $"Failed to upload file version {document.Version?.VersionLabel}",
                exception);
        }

        // Iterate through the prior versions of the document and build a manifest argument version for each
        foreach (var internalDocumentVersion in internalDocuments.Where(v => Version.TryParse(v.Value.Version.VersionLabel, out _)))
        {
            try
            {
                var authorEditor = GetDocumentAuthorAndEditor(internalDocumentVersion.Value);
                var editor = authorEditor.Item1;
                var author = authorEditor.Item2;
                _sharePointUserGroupManager.TryGetAddUserGroup(author,
                    StringConstant.c_pagePermissionsLoginNamePrefix, out var authorUserGroupDetailed, false);

                _sharePointUserGroupManager.TryGetAddUserGroup(editor,
                    StringConstant.c_pagePermissionsLoginNamePrefix, out var editorUserGroupDetailed, false);

                // Each version's blob name is derived from its document id through
                // StringUtil.SHA1. Content is uploaded with the provisioned container's encryption
                // key.
                var azureId = StringUtil.SHA1(internalDocumentVersion.Value.Id);
                azureContainerManager.UploadFile(provisionedContainer.DataContainer.GetBlockBlobReference(azureId),
                    streamGetter, provisionedContainer.EncryptionKey, internalDocumentVersion.Value,
                    null);

                versions.Add(new ManifestArgumentsVersion
                {
                    Id = manifestArguments.Id,
                    ListItemUniqueId = manifestArguments.ListItemUniqueId,
                    Path = manifestArguments.Path,
                    TimeCreated = AsUnspecifiedKind(internalDocumentVersion.Value.Created),
                    TimeLastModified = AsUnspecifiedKind(internalDocumentVersion.Value.LastModified),
                    Author = authorUserGroupDetailed == null
                        ? null
                        : new DeploymentAssignmentExtended
                        {
                            PrincipalId = authorUserGroupDetailed.PrincipalId,
                            Email = authorUserGroupDetailed.Email,
                            DisplayName = authorUserGroupDetailed.DisplayName,
                            UniqueId = authorUserGroupDetailed.UniqueId,
                            Scope = authorUserGroupDetailed.Scope,
                            Login = authorUserGroupDetailed.Login
                        },
                    ModifiedBy = editorUserGroupDetailed == null
                        ? null
                        : new DeploymentAssignmentExtended
                        {
                            PrincipalId = editorUserGroupDetailed.PrincipalId,
                            Email = editorUserGroupDetailed.Email,
                            DisplayName = editorUserGroupDetailed.DisplayName,
                            UniqueId = editorUserGroupDetailed.UniqueId,
                            Scope = editorUserGroupDetailed.Scope,
                            Login = editorUserGroupDetailed.Login
                        },
                    ParentFolderId = folderPathInformation.ParentFolderUniqueId.Equals("/")
                        ? _migrationApiConfiguration.RootFolderId.ToString()
                        : folderPathInformation.ParentFolderUniqueId,
                    AzureId = azureId,
                    ListItemId = manifestArguments.ListItemId,
                    Name = folderPathInformation.FileName,
                    CheckInComment = internalDocumentVersion.Value.CheckInComment,
                    Version = internalDocumentVersion.Value.Version.VersionLabel,
                    FileSize = internalDocumentVersion.Value.FileSize,
                    InitializationVector = internalDocumentVersion.Value.InitializationVector
                });
            }
            catch (Exception exception)
            {
                // The exception carries the failing version's own id, not the main document's.
                throw new SharePointVersionException(
                    internalDocumentVersion.Value.Id, 
                    $"Failed to upload file version {document.Version?.VersionLabel}",
                    exception);
            }
        }

        // Sorting by parsed System.Version puts 1.10 after 1.9, unlike string order. Parse cannot
        // fail here because every entry already passed TryParse.
        manifestArguments.Versions.AddRange(versions.OrderBy(x => Version.Parse(x.Version))
            .ToList());
    }
    private Dictionary<string, InternalDocument> GetVersionDocuments(string originalLocation)
    {
        // Queries stored InternalDocument entries by user key and original location, then loads
        // each one by id.
        var dbClient = DbAccessFactory.Create(ConfigurationResolver.Configuration, typeof(InternalDocument),
            UserConfiguration.ImportName, true, false, false);

        var dictionary = new Dictionary<string, object>
        {
            { "UserKey", UserConfiguration.ImportName },
            { "OriginalLocation", originalLocation }
        };

        var ids = dbClient.GetEntries(dictionary, false)
            .Select(e => e.Id)
            .ToList();

        // Documents are keyed by their Id; a loaded Id already present is logged and skipped, so
        // each document appears once. The result is never null, and no matches give an empty
        // dictionary.
        var dummy = new Dictionary<string, InternalDocument>();
        if (!ids.Any())
        {
            return new Dictionary<string, InternalDocument>();
        }

        
        foreach (var id in ids)
        {
            var doc = new InternalDocument(ConfigurationResolver.Configuration, UserConfiguration.ImportName);
            doc.Load(id);

            if (dummy.ContainsKey(doc.Id))
            {
                Logger.Debug("This document {0} meets both filters.", doc.OriginalLocation);
                continue;
            }

            dummy.Add(doc.Id, doc);
        }

        return dummy;
    }

    /// <summary>
    /// Imports the folders of the folder map and waits for the resulting jobs to complete
    /// </summary>
    private void ImportFoldersInternal()
    {
        var spw = Stopwatch.StartNew();
        // The monitor, manifest builder, job manager and results processor are wired to each other
        // here, so InitialiseInternal must already have created the monitor and results processor.
        jobProgressMonitor.Initialise("ImportFile", false);
        manifestBuilder.Initialise(migrationApiJobManager);
        migrationApiJobManager.Initialise(
            manifestBuilder,
            jobProgressMonitor,
            _migrationApiConfiguration,
            true,
            UserConfiguration.ExportObjectType,
            UserConfiguration.ImportName);
        resultsProcessor.Initialise(_migrationApiConfiguration.ListUrl);

        // Errors left from earlier work are raised before any folder is queued.
        ThrowIfAnyError();
        // Folders are queued in descending StreamType order.
        var folders = _folderMap.Values.OrderByDescending(x => x.StreamType);
        Logger.Debug("List.ServerRelativePath:{0}", _migrationApiConfiguration.ListServerRelativePath);
        ImportFolders(folders);

        // The folder for failed truncations is imported once per request from the path manager,
        // and the flag is reset right after.
        if (_sharePointPathManager.ShouldCreateFailedTruncateFolder)
        {
            ImportFolders(_sharePointPathManager.GetFailedTruncateFolder(UserConfiguration));
            _sharePointPathManager.ShouldCreateFailedTruncateFolder = false;
        }

        // Waits for every folder job before the manifest is reset and the processed-folder ids and
        // results are cleared.
        DrainPendingJobsQueue();

        manifestBuilder.ResetManifest();
        ProcessedFoldersIds.Clear();
        resultsProcessor.Clear();
        spw.Stop();
        Logger.Debug("ElapsedPostImport:{0}", spw.Elapsed);
    }
    private void InitialiseInternal()
    {
        Logger.Debug("{migrationType} - {url}", "SPO",
            _migrationApiConfiguration.SiteUrl);

        UserStatistics.UpdateStatus("Importing:Creating SharePoint items", MigrationState.Downloaded);

        // Existing jobs are handled before anything new is prepared for this list.
        migrationApiJobManager.ProcessExistingJobs();

        UserStatistics.UpdateStatus(
            "Importing: Fetching item unique ids (1 of 2): " + _migrationApiConfiguration.ListServerRelativePathLastSegment,
            MigrationState.Downloaded);
        // Loads the items of the target list; the list item id counter is logged right after.
        DocumentLibraryItems(_migrationApiConfiguration.ListId);
        UserStatistics.UpdateStatus(
            "Importing: Fetching details (2 of 2): " + _migrationApiConfiguration.ListServerRelativePathLastSegment,
            MigrationState.Downloaded);
        Logger.Debug("ListItemId: {0}", _currentListItemId);

        // The user-group manager is created before the permission manager, which takes it as a
        // dependency.
        _sharePointUserGroupManager = new MicrosoftGraphSharePointUserGroupManager(GraphService, ConfigurationResolver, OneDriveCsom, UserStatistics, UserConfiguration.ImportName);
        _sharePointUserGroupManager.SetAuthenticateUrl(_oneDriveConfig.AuthenticateUrl);

        _sharePointPermissionManager =
            new SharePointPermissionManager(ConfigurationResolver, _oneDriveConfig, OneDriveCsom,
                _sharePointUserGroupManager, OneDriveRest, UserConfiguration.ImportName);

        manifestBuilder.SetConfiguration(_migrationApiConfiguration);

        (jobProgressMonitor as IDisposable)?.Dispose();
        (resultsProcessor as IDisposable)?.Dispose();
        // The previous monitor and results processor were disposed just above. The results
        // processor is created first because the monitor is built around it, and this runs again
        // on every library switch.
        resultsProcessor = new MigrationApiResultsProcessor(ConfigurationResolver, _sharePointPermissionManager,
            azureContainerManager, UserStatistics, DocumentLoader, migrationApiJobManager, _documentListUniqueId,
            UserConfiguration.ImportName, UserConfiguration);
        jobProgressMonitor = new MigrationJobProgressMonitor(OneDriveCsom, migrationApiJobManager,
            resultsProcessor);
    }

    private void PostImportInternal()
    {
        Logger.Debug("Completing pre enumeration.");

        // Drain errors propagate from here and skip the cleanup after it; CompleteUserImport logs
        // them instead.
        DrainPendingJobsQueue();
        jobProgressMonitor.CancelMonitoring();
        (jobProgressMonitor as IDisposable)?.Dispose();
        (resultsProcessor as IDisposable)?.Dispose();
        // After the drain, the builder and the permission and user-group caches are cleared so the
        // next enumeration starts empty.
        manifestBuilder.ResetManifest();
        _sharePointPermissionManager.Clear();
        _sharePointUserGroupManager.Clear();
        manifestBuilder.Clear();
        Logger.Debug("Finished pre enumeration.");
    }
    
    private void CompleteUserImportInternal()
    {
        Logger.Debug("Post import autonomous migration api actions");

        try
        {
            // Drain errors are logged and not rethrown, so the monitor and results processor are
            // always disposed.
            DrainPendingJobsQueue();
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "Error while draining pending jobs during CompleteUserImport: {reason}", exception.Message);
        }

        (jobProgressMonitor as IDisposable)?.Dispose();
        (resultsProcessor as IDisposable)?.Dispose();
    }

    private void InitialiseLibraryInternal(SharePointDocumentLibrary libraryIdTitle)
    {
        // The library is set up first. If it resolves to the list already in use, nothing else
        // changes.
        var destinationList =
            _sharePointLibraryManager.SetUpLibrary(libraryIdTitle, _teamSiteDocumentLibraryTitle);
        if (_documentListUniqueId == destinationList.Id)
        {
            return;
        }

        // Jobs for the previous library are drained before the list id, configuration and manifest
        // builder move to the new one.
        DrainPendingJobsQueue();
        manifestBuilder.ResetManifest();
 
        _documentListUniqueId = destinationList.Id;
        _oneDriveConfig.ListTitle = libraryIdTitle.Name;
        _oneDriveConfig.ServerRelativeUrl = destinationList.ServerRelativeUrl;
 
        // The path limit shrinks by the server-relative URL length plus one: a 13-character URL
        // gives MaxPath = 389 - 13 - 1 = 375.
        _truncatePath = new PathTruncator(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
        {
            MaxPath = 389 - _oneDriveConfig.ServerRelativeUrl.Length - 1
        };
 
        // A new migration API configuration is fetched for the new list title and validated before
        // it reaches the manifest builder.
        _migrationApiConfiguration = OneDriveCsom.GetMigrationApiConfiguration(
            _oneDriveConfig.AuthenticateUrl,
            _oneDriveConfig.ListTitle, 0);
        _migrationApiConfiguration.Validate();
 
        manifestBuilder.SetConfiguration(_migrationApiConfiguration);
 
        // These managers are created in InitialiseInternal, so Initialise must have run before a
        // library switch. InitialiseInternal below replaces the user-group and permission managers
        // again.
        _sharePointUserGroupManager.Clear(false);
        _sharePointPermissionManager.Clear();
        _sharePointPathManager.Clear();
        // The path manager is rebuilt against the new list id with the folder map stored earlier.
        _sharePointPathManager.Initialise(_folderMap, _documentListUniqueId);
        _sharePointLibraryManager.CheckCreateRequiredFields(_migrationApiConfiguration.ListId);
 
        InitialiseInternal();
    }

    /// <summary>
    /// The explicit interface members return the base class values.
    /// </summary>
    Guid ISharePointOnlineService.DocumentListUniqueId => base.DocumentListUniqueId;

    Dictionary<Guid, InternalSharePointList> ISharePointOnlineService.SiteLists => base.SiteLists;
}
