/*
 * Reads the objects of a SharePoint deployment manifest and handles the document libraries it
 * registers. For those libraries it either stores files and folders as cached internal items or,
 * in an environment scan, turns them into report items passed to a caller-supplied delegate.
 * SaveManifest drives everything: library entries fill two lookup dictionaries, and later file and
 * folder entries are handled only when those dictionaries resolve their library, so the order of
 * objects in the input matters. List item entries attach a permission scope to the cached item
 * with the same unique id, building role assignments and ACL items once per scope id and saving
 * them through the permissions store.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.EnvironmentScan;
using Newtonsoft.Json;
using MelveVia.Grpc.Common;
using OneDriveGroupCollection = global::MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.OneDriveGroupCollection;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader
{
    public class ManifestReaderExport : ManifestReaderBase
    {
        /// <summary>
        /// Used only to build per-item permission report options during an environment scan.
        /// </summary>
        private readonly IOneDriveCsom _oneDriveCsom;
        /// <summary>
        /// Maps a library id to its report library. Only libraries for which GetReportLibrary
        /// returned a value are added, and membership here decides whether a file or folder is
        /// processed at all.
        /// </summary>
        private readonly Dictionary<string, InternalSharePointList> _documentLibraries;
        /// <summary>
        /// Maps a root folder id to its library id. It lets entries without a library id be matched
        /// through their parent folder, and SaveManifest uses it to skip the root folders
        /// themselves.
        /// </summary>
        private readonly Dictionary<string, string> _documentLibraryRootFolders;
        private static readonly Logger Log = LogManager.GetLogger(nameof(ManifestReaderExport));
        /// <summary>
        /// Computed once from the configured import platform and passed to ACL building as the
        /// Google import flag.
        /// </summary>
        private readonly bool _isGoogleImport;
        /// <summary>
        /// Taken from the constructor and used when building sharing link ACL items; role
        /// assignment ACLs use the flag carried in the options instead.
        /// </summary>
        private readonly bool _isGoogleSharedDrive;
        /// <summary>
        /// Throws when oneDriveCsom is null. Both lookup dictionaries start empty, so a new reader
        /// knows no libraries until SaveManifest sees them.
        /// </summary>
        public ManifestReaderExport(Configuration configuration, IOneDriveCsom oneDriveCsom, string importName, bool isGoogleSharedDrive, bool deleteDownloadedFiles = true)
            : base(configuration, importName, deleteDownloadedFiles)
        {
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));

            _oneDriveCsom = oneDriveCsom;

            _documentLibraries = new Dictionary<string, InternalSharePointList>();
            _documentLibraryRootFolders = new Dictionary<string, string>();
            _isGoogleImport = PlatformHelper.IsGoogleImport(configuration.MigrationPlatformImport);
            _isGoogleSharedDrive = isGoogleSharedDrive;
        }

        #region Manifest objects

        /// <summary>
        /// The field of a list item's field collection that names a field reference, and the names it
        /// references.
        /// </summary>
        private const string FieldRef = "FieldRef";
        /// <summary>
        /// FieldType names a field's type entry; the three values after it are the type values that
        /// IsReferenced, IsTitle and IsPermMask each look for.
        /// </summary>
        private const string FieldType = "FieldType";
        private const string FieldRefName = "Name";
        private const string FieldRefTitle = "Title";
        private const string FieldRefPermMask = "PermMask";

        /// <summary>
        /// Libraries come first in a manifest; each file and folder of a known library is stored
        /// once (or, in an environment scan, reported), and each list item's permission scope is
        /// saved for the item it belongs to. Objects of other lists are left out.
        /// </summary>
        protected override void SaveManifest(IEnumerable<SPGenericObject> spGenericObjects, IManifestReaderOptions manifestReaderOptions)
        {
            // Options of another type are copied into export options with only the path, site URL
            // and list id. In that case IsEnvironmentScan is false and there are no roles,
            // assignments, user map or report delegate.
            var options = manifestReaderOptions as ManifestReaderExportOptions ?? new ManifestReaderExportOptions
            {
                ManifestPath = manifestReaderOptions.ManifestPath,
                SiteUrl = manifestReaderOptions.SiteUrl,
                ListId = manifestReaderOptions.ListId
            };
            // Null lists are replaced by empty ones so the LINQ query in AddListItem can enumerate
            // them without a null check.
            options.DeploymentRoles ??= new List<DeploymentRoles>();
            options.DeploymentRoleAssignments ??= new List<DeploymentRoleAssignments>();

            foreach (var spGenericObject in spGenericObjects)
            {
                // Null objects and null items match no case and are skipped, and so are item types
                // not listed here.
                switch (spGenericObject?.Item)
                {
                    case SPDocumentLibrary library:
                        // The counter rises on every library entry, even a repeated one that
                        // DocumentLibrary does not add again.
                        DocumentLibrary(library);
                        base.DocumentLibrary++;
                        break;

                    // A library's root folder is excluded here, so it is neither stored nor
                    // counted. The library comes from the folder itself, else from its parent when
                    // that parent is a library root. A deeper folder without
                    // ContainingDocumentLibrary therefore resolves to an empty id and is skipped.
                    case SPFolder folder when !_documentLibraryRootFolders.ContainsKey(folder.Id ?? string.Empty):
                        var folderLibraryId = folder.ContainingDocumentLibrary ?? GetDocumentLibraryId(folder.ParentFolderId ?? string.Empty);
                        if (!_documentLibraries.ContainsKey(folderLibraryId ?? string.Empty))
                        {
                            break;
                        }

                        // In a scan every folder is reported and counted. Otherwise a folder is
                        // counted only when it was newly added to the cache, not when an item with
                        // the same unique id already exists.
                        if (options.IsEnvironmentScan)
                        {
                            DocumentLibraryFolder(folder, GetDocumentLibrary(folderLibraryId), options);
                            Folders++;
                        }
                        else if (AddDocumentLibraryFolder(folder, GetDocumentLibrary(folderLibraryId), options))
                        {
                            Folders++;
                        }

                        break;

                    case SPFile file:
                        // Same lookup as for folders: the file's list id, else its parent when
                        // that is a library root. A file whose library was not registered earlier
                        // is dropped without being counted.
                        var fileLibraryId = file.ListId ?? GetDocumentLibraryId(file.ParentId ?? string.Empty);
                        if (!_documentLibraries.ContainsKey(fileLibraryId ?? string.Empty))
                        {
                            break;
                        }

                        if (options.IsEnvironmentScan)
                        {
                            DocumentLibraryItem(file, GetDocumentLibrary(fileLibraryId), options);
                            Files++;
                        }
                        else if (AddDocumentLibraryItem(file, GetDocumentLibrary(fileLibraryId), options))
                        {
                            Files++;
                        }

                        break;

                    case SPListItem listItem:
                        // Keeps the largest list item integer id seen in the manifest, in the base
                        // class field.
                        if (listItem.IntIdSpecified && listItem.IntId > _listItemId)
                        {
                            _listItemId = listItem.IntId;
                        }

                        // There is no lookup in a scan or without a DocId. Permissions are
                        // therefore stored only for list items whose document is already in the
                        // cache, such as one added by AddDocumentLibraryItem or
                        // AddDocumentLibraryFolder with that unique id.
                        var item = options.IsEnvironmentScan || string.IsNullOrEmpty(listItem.DocId)
                            ? null
                            : ListItemCsomHelper.GetInternalSharePointItemByUniqueId(Configuration, ImportName, listItem.DocId);
                        if (item != null && !string.IsNullOrEmpty(listItem.ScopeId))
                        {
                            // The cached item gets the scope id even when permissions for that
                            // scope were saved earlier.
                            item.ScopeId = AddListItem(listItem, options, item);
                            ListItemCsomHelper.AddUpdateCache(item);
                        }

                        // Counted for every list item, whether or not a permission scope was
                        // stored.
                        ListItems++;
                        break;
                }
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Stores the permissions of one scope id and returns that id. Items sharing a scope reuse
        /// the first saved record: when Load finds it, nothing is rebuilt.
        /// </summary>
        private string AddListItem(SPListItem item, ManifestReaderExportOptions options, InternalSharePointItem iosi)
        {
            SPListItem manifestItem = item;
            var permissions = new InternalSharePointItemPermissions(Configuration, ImportName);

            // If the ScopeId is already present it does not need to be processed.
            if (permissions.Load(manifestItem.ScopeId))
            {
                return manifestItem.ScopeId;
            }

            DeploymentRoleAssignment deploymentRoleAssignment = null;

            // Flattens the role assignments of every deployment assignment group and keeps the
            // last one whose ScopeId matches. With no match the assignment stays null and is
            // passed on as null.
            foreach (var assignment in options
                .DeploymentRoleAssignments
                    .SelectMany(on => on.RoleAssignment, (on, or) => new { on, or })
                    .Where(add => add.or.ScopeId == manifestItem.ScopeId)
                    .Select(adv => adv.or))
            {
                deploymentRoleAssignment = assignment;
            }

            PermissionState iosip;

            // An item without a list item integer id, which AddDocumentLibraryItem stores as 0,
            // gets no permission state. The saved record then has null role assignments and ACL
            // items, and no sharing links are added.
            if (iosi.ItemId <= 0)
            {
                iosip = null;
            }
            else
            {
                iosip = RoleAssignments(options.DeploymentRoles, deploymentRoleAssignment, options.UsersGroupsMap, options.IsGoogleSharedDrive);
            }

            // Must run after the role assignments exist, because sharing link ACLs are matched
            // against them by group title.
            AddSharingLinkPermissions(options, iosip);

            permissions.SharePointRoleAssignments = iosip?.GetRoleAssignments();
            permissions.AclItems = iosip?.GetAclItems();
            permissions.Id = manifestItem.ScopeId;
            // Saved under the scope id, so later list items with the same ScopeId find the record
            // through Load.
            permissions.Save(true);
            return manifestItem.ScopeId;
        }

        /// <summary>
        /// Adds an ACL item for each role assignment whose member is a sharing link group. A group
        /// qualifies when its title contains "SharingLinks" with a case-sensitive Contains, while
        /// matching an assignment member's title to the group title ignores case.
        /// </summary>
        private void AddSharingLinkPermissions(ManifestReaderExportOptions options, PermissionState iosip)
        {
            if (iosip == null)
            {
                Log.Trace($"Export Manifest: Sharing Link Permissions - '{nameof(iosip)}' is NULL");
                return;
            }

            var userGroups = options.UsersGroupsMap;
            var sharingLinkGroups = userGroups?
                .GroupCollection?
                .Where(g => !string.IsNullOrEmpty(g.Title) && g.Title.Contains("SharingLinks")) ?? new List<OneDriveGroupCollection.Result>(0);

            foreach (var sharingLinkGroup in sharingLinkGroups)
            {
                if (sharingLinkGroup == null)
                {
                    Log.Trace($"Export Manifest: Sharing Link Permissions - '{nameof(sharingLinkGroup)}' is NULL");
                    continue;
                }

                var acls = new List<AclItem>();
                // A set, so a user listed twice in a group contributes one email.
                var clMembers = new HashSet<string>();

                foreach (var member in sharingLinkGroup.Members)
                {
                    // Group members are user ids. Each is resolved to an email through the user
                    // collection, and ids with no matching user are left out.
                    var userResult = userGroups?.UserCollection
                       .FirstOrDefault(g => g?.Id == member);

                    if (userResult != null)
                    {
                        clMembers.Add(userResult.Email);
                    }
                }

                var sharingLinks = iosip.GetRoleAssignments()
                        .Where(r => !string.IsNullOrEmpty(r?.Member?.Title)
                            && r.Member.Title.Equals(sharingLinkGroup.Title, StringComparison.OrdinalIgnoreCase))
                        .ToList();

                foreach (var sharingLink in sharingLinks)
                {
                    // Every matching assignment gets the same list of member emails, and null
                    // results from the helper are dropped.
                    var aclItem = OneDriveHelper.BuildSharingLinkAclExportApi(Configuration, sharingLinkGroup.Title, clMembers.ToList(), sharingLink, _isGoogleSharedDrive);
                    if (aclItem != null)
                    {
                        acls.Add(aclItem);
                    }
                }

                if (acls.Any())
                {
                    iosip.GetAclItems().AddRange(acls);
                }
            }
        }

        /// <summary>
        /// Builds the role assignments for one deployment assignment and converts them to ACL items
        /// using the import-level Google flag and the given shared drive flag. Both results are
        /// kept in one PermissionState.
        /// </summary>
        private PermissionState RoleAssignments(List<DeploymentRoles> deploymentRoles, DeploymentRoleAssignment deploymentRoleAssignment, DeploymentUserGroupMap userGroupMap, bool isGoogleSharedDrive)
        {
            var collRoleAssignments = SharePointMigrationApiExportHelper.RoleAssignments(deploymentRoles, deploymentRoleAssignment, userGroupMap);

            var result = new PermissionState();
            result.SetAclItems(OneDriveHelper.AddAclItems(Configuration, collRoleAssignments, _isGoogleImport, false, isGoogleSharedDrive));
            result.SetRoleAssignments(collRoleAssignments);
            return result;
        }

        #endregion

        /// <summary>
        /// True for a FieldRef entry with a non-empty value, or for a FieldType entry whose value
        /// is "Name". IsTitle and IsPermMask share the FieldRef branch, so any FieldRef entry with
        /// a value passes all three checks; only the FieldType branch tells them apart.
        /// </summary>
        private static bool IsReferenced(SPField field)
        {
            if (field == null)
            {
                return false;
            }
            return (!string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value) && FieldRef == field.Name) ||
                (FieldType == field.Name && FieldRefName == field.Value);
        }

        /// <summary>
        /// Same test as IsReferenced with "Title" as the FieldType value; a null field gives false.
        /// </summary>
        private static bool IsTitle(SPField field)
        {
            if (field == null)
            {
                return false;
            }
            return (!string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value) && FieldRef == field.Name) ||
                (FieldType == field.Name && FieldRefTitle == field.Value);
        }

        /// <summary>
        /// Same test with "PermMask" as the FieldType value; a null field gives false.
        /// </summary>
        private static bool IsPermMask(SPField field)
        {
            if (field == null)
            {
                return false;
            }
            return (!string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value) && FieldRef == field.Name) ||
                (FieldType == field.Name && FieldRefPermMask == field.Value);
        }

        #region Export methods

        /// <summary>
        /// Scan path for a file. It gets permission report options, builds a report item and hands
        /// it to the options' delegate together with the user context; nothing is cached.
        /// </summary>
        private void DocumentLibraryItem(SPFile item, InternalSharePointList internalList, ManifestReaderExportOptions options)
        {
            ThrowIf.Argument.IsNull(item, nameof(item));
            ThrowIf.Argument.IsNull(internalList, nameof(internalList));
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));

            var reportOptions = GetItemReportOptions(item.Url, item.Id, item.ListItemIntIdSpecified, options, item.ListItemIntId);

            var reportItem = EnvironmentScanHelper.GetReportItem(Configuration, reportOptions.RoleAssignments, item, reportOptions.HasUniqueRoleAssignments, reportOptions.ObjectSharingSettings);

            options.ProcessItem(internalList, reportItem, options.SharePointUserContext);
        }

        /// <summary>
        /// Folder counterpart of DocumentLibraryItem, with the same checks and steps.
        /// </summary>
        private void DocumentLibraryFolder(SPFolder folder, InternalSharePointList internalList, ManifestReaderExportOptions options)
        {
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));
            ThrowIf.Argument.IsNull(folder, nameof(folder));
            ThrowIf.Argument.IsNull(internalList, nameof(internalList));

            var reportOptions = GetItemReportOptions(folder.Url, folder.Id, folder.ListItemIntIdSpecified, options, folder.ListItemIntId);

            var reportItem = EnvironmentScanHelper.GetReportItem(Configuration, reportOptions.RoleAssignments, folder, reportOptions.HasUniqueRoleAssignments, reportOptions.ObjectSharingSettings);

            options.ProcessItem(internalList, reportItem, options.SharePointUserContext);
        }

        /// <summary>
        /// Caches a file as an internal item keyed by its unique id and returns true. When that id
        /// is already cached it returns false and changes nothing, so a repeated entry or a rerun
        /// neither duplicates the item nor raises the file count.
        /// </summary>
        private bool AddDocumentLibraryItem(SPFile item, InternalSharePointList internalList, ManifestReaderExportOptions options)
        {
            ThrowIf.Argument.IsNull(item, nameof(item));
            ThrowIf.Argument.IsNull(internalList, nameof(internalList));
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));

            var iosi = ListItemCsomHelper.GetInternalSharePointItemByUniqueId(Configuration, ImportName, item.Id);
            if (iosi != null)
            {
                Log.Trace($"Export Manifest: Document library item '{iosi.UniqueId}: '{iosi.ServerRelativeUrl}' already exists in internal DB, skipping.");
                return false;
            }

            // This single value serves as both the original location and the stream location of
            // the new item.
            var originalUri = $"{options.SiteUrl}{SharePointHelper.EncodePath(item.Url)}";
            var newItem = new InternalSharePointItem(Configuration, ImportName)
            {
                Id = item.Url,
                Name = item.Name,
                OriginalUriLocation = originalUri,
                StreamType = DocumentLocationType.SharePointOnPrem,
                IsFolder = false,
                CreatedBy = item.Author ?? string.Empty,
                Created = item.TimeCreated,
                LastModifiedBy = item.ModifiedBy ?? string.Empty,
                LastModified = item.TimeLastModified,
                ParentId = item.ParentId,
                UniqueId = item.Id,
                Folder = GetFolder(item.Url),
                FolderDepth = PathHelper.GetFolderDepth(GetFolder(item.Url)),
                StreamLocation = originalUri,
                FileSize = GetFileSize(item),
                ServerRelativeUrl = $"{item.ParentWebUrl}/{item.Url}",
                ItemId = item.ListItemIntIdSpecified ? item.ListItemIntId : 0,
            };

            // After this call, a later list item entry whose DocId equals this unique id finds the
            // item and stores its permission scope.
            ListItemCsomHelper.AddUpdateCache(newItem);
            return true;
        }

        /// <summary>
        /// Folder counterpart of AddDocumentLibraryItem, with the same skip on an already cached
        /// unique id. It sets IsFolder, an empty Hash, no file size, and the parent folder id as
        /// ParentId.
        /// </summary>
        private bool AddDocumentLibraryFolder(SPFolder folder, InternalSharePointList internalList, ManifestReaderExportOptions options)
        {
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));
            ThrowIf.Argument.IsNull(folder, nameof(folder));
            ThrowIf.Argument.IsNull(internalList, nameof(internalList));

            var iosi = ListItemCsomHelper.GetInternalSharePointItemByUniqueId(Configuration, ImportName, folder.Id);
            if (iosi != null)
            {
                Log.Trace($"Export Manifest: Document library folder: '{iosi.UniqueId}: '{iosi.ServerRelativeUrl}' already exists in internal DB, skipping.");
                return false;
            }

            var originalUri = $"{options.SiteUrl}{SharePointHelper.EncodePath(folder.Url)}";
            var newItem = new InternalSharePointItem(Configuration, ImportName)
            {
                Id = folder.Url,
                Name = folder.Name,
                OriginalUriLocation = originalUri,
                StreamType = DocumentLocationType.SharePointOnPrem,
                IsFolder = true,
                CreatedBy = folder.Author ?? string.Empty,
                Created = folder.TimeCreated,
                LastModifiedBy = folder.ModifiedBy ?? string.Empty,
                LastModified = folder.TimeLastModified,
                Hash = string.Empty,
                ParentId = folder.ParentFolderId,
                UniqueId = folder.Id,
                Folder = GetFolder(folder.Url),
                FolderDepth = PathHelper.GetFolderDepth(GetFolder(folder.Url)),
                StreamLocation = originalUri,
                ServerRelativeUrl = $"{folder.ParentWebUrl}/{folder.Url}",
                ItemId = folder.ListItemIntIdSpecified ? folder.ListItemIntId : 0,
            };

            ListItemCsomHelper.AddUpdateCache(newItem);
            return true;
        }

        /// <summary>
        /// Registers a library for later files and folders. It also saves the library's root folder
        /// and scope ids as JSON in the object cache under the fixed id "DocumentLibrary_" for this
        /// import name.
        /// </summary>
        private void DocumentLibrary(SPDocumentLibrary lib)
        {
            var reportLibrary = EnvironmentScanHelper.GetReportLibrary(lib);
            // A repeated library, or one for which GetReportLibrary returns null, is not added; in
            // the null case its files and folders are later skipped.
            if (reportLibrary != null && !_documentLibraries.ContainsKey(lib.Id))
            {
                Log.Trace($"Export Manifest: Document library: '{lib.Id}':'{lib.Title}'.");
                _documentLibraries.Add(lib.Id, reportLibrary);
            }

            // The root folder is registered even when the report library was null, so that
            // library's root folder is still excluded from folder processing. The first library to
            // claim a root folder id keeps it.
            if (!_documentLibraryRootFolders.ContainsKey(lib.RootFolderId))
            {
                _documentLibraryRootFolders.Add(lib.RootFolderId, lib.Id);
            }

            var mapper = new MigrationApiExportDocumentLibrary
            {
                RootFolderId = lib.RootFolderId,
                ScopeId = lib.ScopeId,
            };

            var ioc = new InternalObjectCache(Configuration, null)
            {
                Value = JsonConvert.SerializeObject(mapper),
                UserId = ImportName,
                Id = "DocumentLibrary_",
            };
            ioc.Save();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Reads the "Size" attribute among the file's extra attributes. A missing, null or
        /// non-numeric value gives 0, while "2048" gives 2048.
        /// </summary>
        private static long GetFileSize(SPFile spFile)
        {
            var sizeAttr = spFile?.AnyAttr?.FirstOrDefault(x => x.Name == "Size")?.Value;
            if (!long.TryParse(sizeAttr, out var size))
            {
                return 0L;
            }

            return size;
        }

        /// <summary>
        /// Both calls in SaveManifest come after a ContainsKey check, so the exception is reached
        /// only for an unregistered id.
        /// </summary>
        private InternalSharePointList GetDocumentLibrary(string id)
        {
            if (_documentLibraries.TryGetValue(id, out var documentLibrary))
            {
                return documentLibrary;
            }
            throw new Exception($"{id} is not a document library");
        }

        /// <summary>
        /// Resolves a library id from a root folder id. Any other folder id, including an empty
        /// one, yields an empty string.
        /// </summary>
        private string GetDocumentLibraryId(string rootFolder)
        {
            if (_documentLibraryRootFolders.TryGetValue(rootFolder, out var id))
            {
                return id;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the folder part of a path without leading or trailing slashes. For example,
        /// "Docs/Sub/a.txt" has the file name "a.txt", which leaves "Docs/Sub/" and then
        /// "Docs/Sub"; a path with no slash gives an empty string.
        /// </summary>
        private string GetFolder(string url)
        {
            var filename = Path.GetFileName(url);
            return url.Replace(filename, string.Empty).Trim('/');
        }

        /// <summary>
        /// Returns default options when the object has no list item id or the scan is not reporting
        /// file permissions. Otherwise it asks CSOM using the item's absolute URL, built as site
        /// URL + "/" + source URL. sourceId must be a GUID string, or the Guid constructor throws.
        /// </summary>
        private ItemReportOptions GetItemReportOptions(string sourceUrl, string sourceId, bool isListItemInt, ManifestReaderExportOptions options, int? listItemId)
        {
            if (!isListItemInt || !options.SharePointUserContext.ReportOnFilePermissions)
            {
                return new ItemReportOptions();
            }
            var itemUrl = options.SiteUrl + "/" + sourceUrl;
            return _oneDriveCsom.GetItemReportOptions(options.SiteUrl, itemUrl, new Guid(sourceId), options.ListId, listItemId);
        }

        #endregion
    }
}
