/*
 * Turns a loaded CSOM ListItem into an InternalSharePointItem, saves it to a database cache, and
 * offers queries over that cache. MapSharePointItem reads identity, URL, names, dates, users,
 * size, permissions and optional metadata, branching on configuration.MigrationPlatform. It then
 * fills in versions through MigrateVersions and saves the record with AddUpdateCache. The cache
 * methods each get an accessor from DbAccessFactory for InternalSharePointItem and query it with
 * constraints whose column names come from StringDecoder. The ListItem properties read here (File,
 * Folder, Versions, FieldValues, ListItemAllFields) must be loaded on the client context before
 * mapping, or CSOM throws on access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core;
using Microsoft.SharePoint.Client;
using NLog;
using System.Text.RegularExpressions;
using ObjectSharingSettings = global::MelveVia.Migrate.Migration.Core.ObjectSharingSettings;
using FileVersion = global::Microsoft.SharePoint.Client.FileVersion;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    public static class ListItemCsomHelper
    {
        /// <summary>
        /// Shared by every method here. Mapping failures are logged as warnings and rethrown;
        /// version author lookup failures are logged as errors and swallowed.
        /// </summary>
        internal static Logger Log = LogManager.GetLogger("MelveVia.Migrate.Migration.SharePoint.Common.ListItemCsomHelper");

        /// <summary>
        /// Returns null for Form Template and Site Page content types outside subsite mode; nothing
        /// is cached for them, so callers must handle null. Any other failure is logged and
        /// rethrown. On success the item is saved through AddUpdateCache before it is returned, so
        /// the cache holds every field set below, including the rewritten ParentId.
        /// </summary>
        public static InternalSharePointItem MapSharePointItem(this ListItem item, List<RoleAssignment> roleAssignments, ObjectSharingSettings sharingSettings, Configuration configuration, string userId, SharePointDocumentLibrary libraryTitle, string documentDefaultView, string googleFolder, List<string> customFields)
        {
            var returnItem = new InternalSharePointItem(configuration, userId);
            try
            {
                // In subsite-to-subsite mode the id comes from a named field rather than from File
                // or Folder, and ParentId is left unset.
                if (configuration.MigrationPlatform == MigrationPlatformExport.SharePointSubsiteToSharePointSubsite)
                {
                    if (item[StringDecoder.GetString(556610598)] == null)
                    {
                        // The exception message is just the field name, so the catch below logs
                        // which field was missing.
                        throw new Exception(StringDecoder.GetString(556610598));
                    }

                    // Parsing through Guid normalises the format: "{A1B2C3D4-...}" becomes
                    // "a1b2c3d4-..." (lowercase, no braces). An unparsable value throws
                    // FormatException, which is logged and rethrown.
                    returnItem.UniqueId = new Guid(item[StringDecoder.GetString(556610598)].ToString()).ToString();
                }
                else
                {
                    // ContentType can be null, so it is checked before either comparison.
                    if (item["ContentType"] != null)
                    {
                        if (item["ContentType"].Equals("Form Template"))
                        {
                            return null;
                        }

                        if (item["ContentType"].Equals("Site Page"))
                        {
                            return null;
                        }
                    }

                    // Normalised by GetUniqueId so it can be compared with
                    // libraryTitle.RootFolderUniqueId further down.
                    returnItem.ParentId = GetUniqueId(item["ParentUniqueId"]);
                    returnItem.UniqueId = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.UniqueId.ToString() : item.File.UniqueId.ToString();
                }

                returnItem.IsFolder = item.FileSystemObjectType == FileSystemObjectType.Folder;
                returnItem.ServerRelativeUrl = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.ServerRelativeUrl : item.File.ServerRelativeUrl;
                // The name is the last path segment: "/sites/a/Docs/Reports/q1.docx" gives
                // "q1.docx".
                returnItem.Name = returnItem.ServerRelativeUrl.Split('/').Last();
                // Both timestamps are stored in UTC so values from servers in different zones
                // compare correctly.
                returnItem.LastModified = ((DateTime)item["Modified"]).ToUniversalTime();

                if (configuration.MigrationPlatform == MigrationPlatformExport.SharePointListToSharePointList)
                {
                    if (item.FieldValues.ContainsKey(StringDecoder.GetString(556610982)) && item[StringDecoder.GetString(556610982)] != null)
                    {
                        // Strips HTML tags from the rich-text value: "<div><b>Draft</b>
                        // copy</div>" becomes "Draft copy". Entities such as &amp; are left as
                        // they are.
                        var description = Regex.Replace(item[StringDecoder.GetString(556610982)].ToString(), "<[^>]+>", string.Empty);
                        returnItem.Description = description;
                    }
                }

                // The ContainsKey check comes first because the indexer on a field that was not
                // loaded throws instead of returning null.
                if (item.FieldValues.ContainsKey(StringDecoder.GetString(556610945)) && item[StringDecoder.GetString(556610945)] != null)
                {
                    returnItem.Title = item[StringDecoder.GetString(556610945)].ToString();
                }

                // Modified
                if (item[StringDecoder.GetString(556610649)] is FieldUserValue fieldUserValue)
                {
                    // Only the email is kept; a user without an email gives an empty string (see
                    // GetUsername).
                    returnItem.LastModifiedBy = GetUsername(fieldUserValue);
                }

                returnItem.Created = ((DateTime)item[StringDecoder.GetString(556610671)]).ToUniversalTime();

                if (item[StringDecoder.GetString(556610636)] is FieldUserValue userValue)
                {
                    returnItem.CreatedBy = GetUsername(userValue);
                }

                if (configuration.MigrationPlatform == MigrationPlatformExport.SharePointListToSharePointList)
                {
                    // The null-conditional and ?? false make a missing content type count as not a
                    // notebook.
                    returnItem.IsOneNoteNotebook = item["ContentType"]?.Equals("OneNote Notebook") ?? false;
                }

                // Folders have no stream, so their size is recorded as 0.
                returnItem.FileSize = item.FileSystemObjectType == FileSystemObjectType.Folder ? 0 : item.File.Length;
                returnItem.StreamType = configuration.IsSharePointOnPremise() ? DocumentLocationType.Server : DocumentLocationType.Cloud;

                if (configuration.MigrationPlatform == MigrationPlatformExport.SharePointListToSharePointList)
                {
                    // In list-to-list mode, files prefer File.LinkingUrl when it is non-empty and
                    // fall back to the field value. Folders always use the field value.
                    returnItem.OriginalUriLocation = item.FileSystemObjectType == FileSystemObjectType.Folder ? (string)item[StringDecoder.GetString(556610770)] : string.IsNullOrEmpty(item.File.LinkingUrl) ? (string)item[StringDecoder.GetString(556610770)] : item.File.LinkingUrl;
                }
                else
                {
                    returnItem.OriginalUriLocation = (string)item[StringDecoder.GetString(556610770)];
                }

                // Read from the File or Folder's own ListItemAllFields, so those nested objects
                // must have been loaded with HasUniqueRoleAssignments.
                returnItem.HasUniqueRoleAssignments = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.ListItemAllFields.HasUniqueRoleAssignments : item.File.ListItemAllFields.HasUniqueRoleAssignments;
                returnItem.SharePointRoleAssignment = OneDriveHelper.RoleAssignments(roleAssignments);
                returnItem.StreamLocation = (string)item[StringDecoder.GetString(556610770)];
                returnItem.LibraryIdTitle = libraryTitle;

                // Id is the library-relative folder path plus the item name with the leading slash
                // removed, for example "Docs/Reports/q1.docx". It is the key later returned by
                // GetSharePointItemKeysCache.
                returnItem.Id = BuildInternalSharePointItemId(
                    OneDriveHelper.GetFolderPathIncludingLibraryTitle(returnItem.ServerRelativeUrl, documentDefaultView, libraryTitle.Name, configuration, googleFolder),
                    returnItem.Name);

                // The hash is computed from the partly filled returnItem, before ParentId is
                // rewritten and before custom fields and versions are added.
                returnItem.Hash = item.GetHash(configuration, returnItem);

                // Sharing settings are attached only in list-to-list mode, even when supplied.
                if (sharingSettings != null)
                {
                    if (configuration.MigrationPlatform == MigrationPlatformExport.SharePointListToSharePointList)
                    {
                        returnItem.ObjectSharingSettings = sharingSettings;
                    }
                }

                returnItem.FolderDepth = PathHelper.GetFolderDepth(returnItem.ServerRelativeUrl);

                // Children of the library root get a substitute parent: the decoded constant when
                // importing into a document library, otherwise the library's own Id.
                if (libraryTitle.RootFolderUniqueId == returnItem.ParentId)
                {
                    if (configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointDocumentLibrary)
                    {
                        returnItem.ParentId = StringDecoder.GetString(556612631);
                    }
                    else
                    {
                        returnItem.ParentId = libraryTitle.Id;
                    }
                }

                // Custom metadata is copied only when the option is on and the list is non-empty.
                // Only fields that exist in FieldValues are copied, and each key at most once,
                // because dictionary keys are unique.
                if (configuration.SharePointDocumentMetadata && customFields != null)
                {
                    if (customFields.Any())
                    {
                        foreach (var keyValuePair in item.FieldValues)
                        {
                            if (customFields.Contains(keyValuePair.Key))
                            {
                                returnItem.CustomFields.Add(keyValuePair.Key, keyValuePair.Value);
                            }
                        }
                    }
                }

                // migrate versions
                if (PlatformHelper.ShouldMigrateVersions(configuration))
                {
                    MigrateVersions(returnItem, item, configuration);
                }

                if (configuration.IsSharePointOnPremise())
                {
                    // On-premise items also record their containing folder path: the same path as
                    // Id, but with no item name appended.
                    returnItem.Folder = BuildInternalSharePointItemId(
                        OneDriveHelper.GetFolderPathIncludingLibraryTitle(returnItem.ServerRelativeUrl, documentDefaultView, libraryTitle.Name, configuration, googleFolder), null);
                }

                // Saving happens only after every field is set; a failure anywhere above skips the
                // save because of the rethrow.
                AddUpdateCache(returnItem);
            }
            catch (Exception exception)
            {
                Log.Warn(exception, "GetSharePointItem", exception.Message);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            return returnItem;
        }

        /// <summary>
        /// Sets Version to the label pair and copies the check-in comment. It then adds
        /// FileVersionExport entries for the labels that
        /// FileVersionUtil.FilterMajorVersionsWithLabels picks, given
        /// configuration.PreviousDocumentVersions. Folders are skipped.
        /// </summary>
        private static void MigrateVersions(InternalSharePointItem returnItem, ListItem item, Configuration configuration)
        {
            if (returnItem.IsFolder)
            {
                return;
            }

            // Key and Value both start as the current label. If the file has no stored versions
            // this pair is final.
            returnItem.Version = new KeyValuePair<string, string>(item.File.UIVersionLabel, item.File.UIVersionLabel);
            returnItem.CheckInComment = item.File.CheckInComment;

            var fileVersions = item.File.Versions;
            if (!fileVersions.Any())
            {
                return;
            }

            // save previous versions
            var (currentDocVersion, previousMajorVersions) = FileVersionUtil.FilterMajorVersionsWithLabels(fileVersions.Select(fileVersion => fileVersion.VersionLabel).ToList(),
                configuration.PreviousDocumentVersions, returnItem.Version.Key);

            // Only labels that match an existing FileVersion exactly produce an entry; unmatched
            // labels are dropped.
            foreach (var previousMajorVersion in previousMajorVersions)
            {
                var foundVersion = fileVersions.FirstOrDefault(fileVersion => fileVersion.VersionLabel.Equals(previousMajorVersion.Key));
                if (foundVersion != null)
                {
                    var fileVersion = MapFileVersion(foundVersion, returnItem, previousMajorVersion);
                    returnItem.Versions.Add(fileVersion);
                }
            }

            // The key keeps the live label; the value becomes the label chosen by the filter for
            // the current document.
            returnItem.Version = new KeyValuePair<string, string>(returnItem.Version.Key, currentDocVersion);
        }

        /// <summary>
        /// Returns null for folders or a null version. The Id joins the item's UniqueId and the
        /// source label with ":_:", for example "a1b2...:_:2.0". Version and VersionLabel come from
        /// the filtered pair, not from the FileVersion.
        /// </summary>
        private static FileVersionExport MapFileVersion(FileVersion fileVersion, InternalSharePointItem returnItem, KeyValuePair<string, string> previousVersion)
        {
            if (returnItem.IsFolder || fileVersion == null) return null;

            var createdBy = GetVersionCreatedBy(fileVersion);

            var fileVersionMap = new FileVersionExport
            {
                CheckInComment = fileVersion.CheckInComment ?? string.Empty,
                Created = fileVersion.Created.ToUniversalTime(),
                Size = fileVersion.Size,
                CreatedBy = createdBy,
                VersionLabel = previousVersion.Value,
                Version = previousVersion.Key,
                Id = returnItem.UniqueId + ":_:" + fileVersion.VersionLabel
            };
            return fileVersionMap;
        }

        /// <summary>
        /// Tries the author's email, then UserPrincipalName, then LoginName, and finally an empty
        /// string. Any exception, such as an unloaded CreatedBy, is logged and leaves the result
        /// empty, so one bad version does not fail the whole item.
        /// </summary>
        private static string GetVersionCreatedBy(FileVersion fileVersion)
        {
            var createdBy = string.Empty;
            try
            {
                createdBy = fileVersion.CreatedBy?.Email;
                if (string.IsNullOrEmpty(createdBy))
                {
                    createdBy = fileVersion.CreatedBy?.UserPrincipalName ?? fileVersion.CreatedBy?.LoginName ?? string.Empty;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "GetVersionCreatedBy", exception.Message);
            }
            return createdBy;
        }

        /// <summary>
        /// SharePoint, sometimes returns GUIDs in lower case with trailing brackets {} ...
        /// </summary>
        private static string GetUniqueId(object parent)
        {
            if (parent == null)
            {
                return null;
            }
            return parent.ToString().ToLower().Trim('{', '}');
        }

        /// <summary>
        /// Returns the email or an empty string; no other identity is tried, unlike
        /// GetVersionCreatedBy.
        /// </summary>
        private static string GetUsername(FieldUserValue fieldUserValue)
        {
            if (fieldUserValue == null)
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(fieldUserValue.Email))
            {
                return fieldUserValue.Email;
            }

            return string.Empty;
        }

        /// <summary>
        /// Appends "/name" when a name is given and strips leading slashes. ("/sites/x/Docs",
        /// "a.txt") gives "sites/x/Docs/a.txt", and ("/sites/x/Docs", null) gives "sites/x/Docs".
        /// </summary>
        public static string BuildInternalSharePointItemId(string serverRelativeUrl, string lastFolderName)
        {
            if (!string.IsNullOrEmpty(lastFolderName))
            {
                lastFolderName = "/" + lastFolderName;
            }
            else
            {
                lastFolderName = string.Empty;
            }

            serverRelativeUrl += lastFolderName;
            // Remove leading /
            serverRelativeUrl = serverRelativeUrl.TrimStart('/');
            return serverRelativeUrl;
        }

        /// <summary>
        /// Loads by key; returns null for an empty id or when Load reports nothing found.
        /// </summary>
        public static InternalSharePointItem GetInternalSharePointItem(string id, Configuration configuration, string userId)
        {
            if (string.IsNullOrEmpty(id)) return null;

            var retrieved = new InternalSharePointItem(configuration, userId);
            var loaded = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).Load(retrieved, id);
            if (!loaded)
            {
                return null;
            }

            return retrieved;
        }

        /// <summary>
        /// A null item is ignored. Save is the single write path used by MapSharePointItem.
        /// </summary>
        public static void AddUpdateCache(InternalSharePointItem item)
        {
            item?.Save();
        }

        /// <summary>
        /// Filters by user and by the folder flag. Each given column is sorted ascending, and
        /// paging stays null when there are none. The result is deferred, so the query runs when it
        /// is enumerated.
        /// </summary>
        public static IEnumerable<InternalSharePointItem> GetSharePointItemsFromCache(bool isFolder, List<string> sortColumns, string userId, Configuration configuration)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613091), Value = userId },
                new() { Name = StringDecoder.GetString(556613104), Value = isFolder },
            };

            Paging paging = null;
            if (sortColumns != null && sortColumns.Any())
            {
                paging = new Paging();
                paging.SortColumns.AddRange(sortColumns.Select(x => new SortColumn { ColumnName = x, SortDirection = Grpc.Common.Models.Enums.SortDirection.ASC }));
            }

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, paging, false, -1);
        }

        /// <summary>
        /// Same filter as GetSharePointItemsFromCache, but through GetEntriesOrdered and returning
        /// only Id values. An empty sort list is passed rather than null when no columns are given.
        /// </summary>
        public static IEnumerable<string> GetSharePointItemKeysCache(bool isFolder, List<string> sortColumns, string userId, Configuration configuration)
        {
            var dbConstraints = new Dictionary<string, object>
            {
                { StringDecoder.GetString(556613091), userId },
                { StringDecoder.GetString(556613104), isFolder },
            };

            var paging = new List<SortColumn>();
            if (sortColumns != null && sortColumns.Any())
            {
                foreach (var sortColumn in sortColumns)
                {
                    paging.Add(new SortColumn { ColumnName = sortColumn, SortDirection = Grpc.Common.Models.Enums.SortDirection.ASC });
                }
            }

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetEntriesOrdered<InternalSharePointItem>(dbConstraints, paging).Select(x => x.Id);
        }

        /// <summary>
        /// Empties the whole cache store for this configuration and user.
        /// </summary>
        public static void Clear(Configuration configuration, string userId)
        {
            DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).Clear();
        }

        /// <summary>
        /// Uses the same decoded field name that MapSharePointItem requires in subsite mode, scoped
        /// by importName; the first match is returned.
        /// </summary>
        public static InternalSharePointItem GetInternalSharePointItemByUniqueId(Configuration configuration, string importName, string uniqueId)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556610598), Value = uniqueId },
            };

            return GetInternalSharePointItem(configuration, importName, dbConstraints);
        }

        /// <summary>
        /// Unlike GetChildren, this adds no user constraint and filters on the folder flag,
        /// defaulting to folders only.
        /// </summary>
        public static IEnumerable<InternalSharePointItem> GetInternalSharePointItemByParentId(Configuration configuration, string importName, string uniqueId, bool isFolder = true)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613119), Value = uniqueId },
                new() { Name = StringDecoder.GetString(556613104), Value = isFolder }
            };

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), importName).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, null, false, -1);
        }

        /// <summary>
        /// Returns the first match or null. If several rows match, which one comes first depends on
        /// the store's order, because no paging is given.
        /// </summary>
        private static InternalSharePointItem GetInternalSharePointItem(Configuration configuration, string userId, List<DbConstraint> dbConstraints)
        {
            var items = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, null, false, -1);
            return items?.FirstOrDefault();
        }

        /// <summary>
        /// Matches on one column using the collating sequence given in CollatingSequence, and
        /// returns the first hit or null.
        /// </summary>
        public static InternalSharePointItem GetByPath(Configuration configuration, string importName, string path)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613070), Value = path, CollatingSequence = StringDecoder.GetString(556613242)},
            };

            return GetInternalSharePointItem(configuration, importName, dbConstraints);
        }

        /// <summary>
        /// Differs from GetFoldersWithBrokenInheritance only in the folder-flag value: false here,
        /// true there.
        /// </summary>
        public static IEnumerable<InternalSharePointItem> GetRestrictedFiles(Configuration configuration, string userId)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613091), Value = userId },
                new() { Name = StringDecoder.GetString(556613104), Value = false },
                new() { Name = StringDecoder.GetString(556610565), Value = true },
            };

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, null, false, -1);
        }

        public static IEnumerable<InternalSharePointItem> GetFoldersWithBrokenInheritance(Configuration configuration, string userId)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613091), Value = userId },
                new() { Name = StringDecoder.GetString(556613104), Value = true },
                new() { Name = StringDecoder.GetString(556610565), Value = true },
            };

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, null, false, -1);
        }

        /// <summary>
        /// Same lookup as the importName overload, with the parameters in a different order and
        /// userId as the scope.
        /// </summary>
        public static InternalSharePointItem GetInternalSharePointItemByUniqueId(string uniqueId, Configuration configuration, string userId)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556610598), Value = uniqueId },
            };

            return GetInternalSharePointItem(configuration, userId, dbConstraints);
        }

        /// <summary>
        /// Returns whatever the store's Delete reports for the given key.
        /// </summary>
        public static bool DeleteFromCache(Configuration configuration, string userId, string itemId)
        {
            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).Delete(itemId);
        }

        /// <summary>
        /// The exclusion runs in memory after the query and ignores case. When excludeUniqueId is
        /// null, only items whose UniqueId is also null are dropped.
        /// </summary>
        public static IEnumerable<InternalSharePointItem> GetSiblings(Configuration configuration, string userId, string parentId, string excludeUniqueId)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613091), Value = userId },
                new() { Name = StringDecoder.GetString(556613119), Value = parentId },
            };

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, null, false, -1).Where(x => !string.Equals(x.UniqueId, excludeUniqueId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Folders for this user whose extra decoded flag column is true.
        /// </summary>
        public static IEnumerable<InternalSharePointItem> GetSyntheticFolders(Configuration configuration, string userId)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613091), Value = userId },
                new() { Name = StringDecoder.GetString(556613104), Value = true },
                new() { Name = StringDecoder.GetString(556612902), Value = true },
            };

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, null, false, -1);
        }

        /// <summary>
        /// Filters only by user and parent, so files and folders are both returned, unfiltered and
        /// deferred.
        /// </summary>
        public static IEnumerable<InternalSharePointItem> GetChildren(Configuration configuration, string userId, string parentUniqueId)
        {
            var dbConstraints = new List<DbConstraint>
            {
                new() { Name = StringDecoder.GetString(556613091), Value = userId },
                new() { Name = StringDecoder.GetString(556613119), Value = parentUniqueId },
            };

            return DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId).GetObjectsDeferred<InternalSharePointItem>(dbConstraints, null, false, -1);
        }
    }
}
