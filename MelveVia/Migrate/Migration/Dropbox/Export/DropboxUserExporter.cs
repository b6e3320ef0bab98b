/*
 * Exports one user's Dropbox documents into the migration pipeline and records each result with
 * the migration monitor and statistics. ProcessAccountCreate must run first: it wires the monitor
 * callbacks and the two delegates, and SetupConfiguration builds the reader and the SQLite-backed
 * stores for seen ids and registered folders. ProcessDocuments, or ProcessAccountFailedItems for
 * retries, then resolves the export root through ProcessRootFolder and passes
 * DropboxProcessItemArgs to the reader, which calls back through the delegates for each entry.
 * After traversal, ProcessRemainingDocuments hands the collected ids to the monitor, then clears
 * the store and disposes the permission cache. For Google imports of shared folders, team folder
 * users and groups are paged from the API and cached for permission mapping.
 */
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListMembers;
using MelveVia.Migrate.Migration.Dropbox.Services;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Dropbox.Export;

public partial class DropboxUserExporter : UserExporterBase
{
    /// <summary>
    /// The reader
    /// </summary>
    private DropboxServiceReader reader;

    /// <summary>
    /// The repository factory
    /// </summary>
    private readonly IRepositoryFactory repositoryFactory;

    /// <summary>
    /// The permission caches
    /// </summary>
    private readonly HashSet<string> permissionCaches = [];

    /// <summary>
    /// Handed to the reader in every DropboxProcessItemArgs; ProcessAccountCreate points it at
    /// ProcessDropboxItem, whose false result stops traversal below the root.
    /// </summary>
    private ProcessDropboxItemDelegate processDropboxItem;

    /// <summary>
    /// Set to RegisterFolder in ProcessAccountCreate, so folders the reader reports are added to
    /// uniqueFolderPaths.
    /// </summary>
    private ProcessDropboxFolderDelegate processDropboxFolder;

    /// <summary>
    /// Statistics for the current account, stored by ProcessAccountCreate and updated by the
    /// processing and retry methods.
    /// </summary>
    private IUserStatistics statistics;

    /// <summary>
    /// Built in SetupConfiguration and used both to construct the reader and to call its SetUp.
    /// </summary>
    private DropboxServiceInitArgs initArgs;

    /// <summary>
    /// Dropbox ids gathered during export, each mapped to a bool; ProcessRemainingDocuments casts
    /// every value to bool, so any other value type would throw there. It exists only after
    /// SetupConfiguration created it.
    /// </summary>
    private SqliteBackedDictionary<object> dropboxIdDictionary;

    /// <summary>
    /// Folders already registered, keyed by normalized lower-case path; checked during retries so
    /// that only missing ancestor folders are fetched again.
    /// </summary>
    private SqliteBackedDictionary<ListFolderEntry> uniqueFolderPaths;

    /// <summary>
    /// Created only when the user has a documents destination path; otherwise null is passed to
    /// each DropboxItemExporter.
    /// </summary>
    private IDestinationFolderProcessor destinationFolderProcessor;

    /// <summary>
    /// Created only for Google imports, so it stays null otherwise; ProcessRemainingDocuments
    /// disposes it with a null check.
    /// </summary>
    private IDropboxPermissionCache permissionCache;

    /// <summary>
    /// Every instance shares one logger named "DropboxExport".
    /// </summary>
    static DropboxUserExporter()
    {
        _logger = LogManager.GetLogger("DropboxExport");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DropboxUserExporter"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="repositoryFactory">The repository factory.</param>
    /// <exception cref="System.ArgumentNullException">configuration
    /// or</exception>
    public DropboxUserExporter(Configuration configuration, IRepositoryFactory repositoryFactory) : base(configuration)
    {
        // The base constructor also receives configuration; the null check here guards this
        // class's own use of it.
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this.repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    /// <summary>
    /// Creates the reader and the stores only for standard, team member, cloud storage and shared
    /// folder users who process documents. In every other case reader stays null, and
    /// ProcessDocuments then does nothing.
    /// </summary>
    private void SetupConfiguration()
    {
        if (_user.ObjectType == UserType.Standard ||
            _user.ObjectType == UserType.TeamMember ||
            _user.ObjectType == UserType.CloudStorage ||
            _user.ObjectType == UserType.SharedFolder)
        {
            if (_user.ProcessDocuments)
            {
                _logger.Debug("Creating document dictionaries.");
                dropboxIdDictionary = new SqliteBackedDictionary<object>(_configuration, _user.ImportName, "DropboxIds", false)
                {
                    CacheSize = 0,
                };
                // The file name joins the export name with the documents path, so each export root
                // gets its own folder store.
                string fileName = "Folders_" + _user.ExportName + "_" + _user.DocumentsPath;
                uniqueFolderPaths = new SqliteBackedDictionary<ListFolderEntry>(_configuration, _user.ExportName, fileName, true)
                {
                    CacheSize = 0,
                };
                // Seeding the empty key makes the root path count as already registered.
                uniqueFolderPaths.Add(string.Empty, new ListFolderEntry { Id = string.Empty });
                initArgs = new DropboxServiceInitArgs(_configuration, _user.ExportName, repositoryFactory, _user.ExportObjectType);
                reader = new DropboxServiceReader(initArgs);
                reader.SetUp(initArgs);

                _logger.Debug("Migration platform: {0}, user type: {1}", _configuration.MigrationPlatformImport, _user.ObjectType);
                if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
                {
                    // The permission cache is only created here, so non-Google imports run without
                    // one.
                    permissionCache = new DropboxPermissionCache(_configuration, _user.ExportName);

                    _logger.Info("User: {0}, export user type: {1}, name: {2}", _user.ObjectType, _user.ExportObjectType, _user.ExportName);
                    if (_user.ExportObjectType == UserType.SharedFolder)
                    {
                        // Shared folder exports load team folder members and groups into the
                        // permission cache before any item is exported.
                        LoadTeamFolderPermissions();
                        return;
                    }
                }
                else
                {
                    _logger.Debug("Non-Google import platform type.");
                }
            }
        }
    }

    /// <summary>
    /// Has to run before ProcessDocuments or ProcessAccountFailedItems, because it sets up the
    /// delegates, statistics, reader and stores that they rely on.
    /// </summary>
    private void ProcessAccountCreate(IUserStatistics statistics)
    {
        if (_monitor != null)
        {
            // Lets the monitor reopen a source file and re-read its hash and size through this
            // exporter.
            _monitor.SourceStreamGetter = GetStream;
            _monitor.GetRefreshedFileHash = GetRefreshedFileSha256;
        }

        this.statistics = statistics;
        processDropboxItem = ProcessDropboxItem;
        processDropboxFolder = RegisterFolder;
        SetupConfiguration();

        if (!string.IsNullOrEmpty(_user.DocumentsDestinationPath))
        {
            destinationFolderProcessor = GetDestinationFolderProcessorFactory().GetProcessor(_configuration, _user, _monitor, statistics);
        }
    }

    /// <summary>
    /// Retries documents recorded as failed for this user. Each failed item is rebuilt from its
    /// parent folder chain, and then the shared remaining-id processing runs.
    /// </summary>
    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
    {
        ProcessAccountCreate(statistics);

        IEnumerable<FailedItemRetry> failedItems = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.ExportDocument, _user.ExportName);
        if (failedItems.IsNullOrEmpty())
        {
            _logger.Debug("Dropbox: failed items are empty for user: {0}", _user.ImportName);
            return;
        }

        // Resolves the root first so the args carry the same folder depth and alternate-root flag
        // as a full export; its ContinueExport result is not consulted here.
        DropboxExportEntries folderEntry = ProcessRootFolder(string.Empty);
        if (folderEntry == null)
        {
            throw new DropboxExporterException("The Folder entries are empty.");
        }

        DropboxProcessItemArgs args = new(processDropboxItem, processDropboxFolder, false)
        {
            FolderPath = folderEntry.FolderPath,
            FolderDepth = folderEntry.FolderDepth,
            HasAlternateRoot = folderEntry.HasAlternateRoot,
        };

        // Once this flag is set, the catch rethrows, which ends the whole retry run.
        bool recordFolderFailure = false;
        string dropboxId = null;
        foreach (FailedItemRetry failedItem in failedItems)
        {
            ItemResultExport exportResult = ItemExporterBase.GetItemResultExport(_configuration, failedItem.Id, _user.ImportName, MessageType.ExportDocument);
            exportResult.FailedItem = failedItem;

            List<string> folderPaths = [];
            try
            {
                // Failed items whose source ids yield no Dropbox document id are skipped without
                // being recorded.
                if (!DropboxFailedItemHelper.GetDocumentId(failedItem.SourceIds, out dropboxId))
                {
                    continue;
                }

                ListFolderEntry entry = reader.GetFileInformation(dropboxId) ?? throw new DropboxExporterException(dropboxId + " - Document entry was not found.");
                string folderPath = entry.ParentPath;
                // Inserting each parent at index 0 orders the list from the outermost ancestor
                // down to the file's parent, so folders are processed before their contents. The
                // loop stops when GetParentPathTrimmed yields an empty path.
                folderPaths.Insert(0, folderPath);
                while (true)
                {
                    PathHelper.GetParentPathTrimmed(folderPath, out folderPath);
                    if (string.IsNullOrEmpty(folderPath) || string.Empty.Equals(folderPath))
                    {
                        break;
                    }

                    folderPaths.Insert(0, folderPath);
                }

                foreach (string folderPathItem in folderPaths.Where(d => !string.IsNullOrEmpty(d)))
                {
                    // Only folders not yet registered are fetched and processed; a failure here
                    // marks the run as a folder failure.
                    if (!uniqueFolderPaths.ContainsKey(DropboxExtensions.NormalizePath(folderPathItem)) && !string.Empty.Equals(folderPathItem))
                    {
                        try
                        {
                            args.Entry = reader.GetMetadata(folderPathItem, true, true);
                            reader.ProcessItem(args);
                        }
                        catch (Exception)
                        {
                            recordFolderFailure = true;
                            throw;
                        }
                    }
                }

                // The file itself is processed last, with its display path as the folder path.
                args.Entry = entry;
                args.FolderPath = entry.PathDisplay;
                reader.ProcessItem(args);
            }
            catch (Exception ex)
            {
                // Folder failures are counted and saved as folder errors and then abort the run.
                // File failures are saved and the loop moves on to the next item.
                if (recordFolderFailure)
                {
                    statistics.DocumentFolderExportFailure++;
                }
                else
                {
                    statistics.DocumentExportFailure++;
                }

                exportResult.Details = (recordFolderFailure ? "Folder: " : "File: ") + "Process failed - " + ex.Message;
                ItemExporterBase.SaveItemError(exportResult, failedItem.Id, recordFolderFailure ? MessageType.ExportDocumentFolder : MessageType.ExportDocument, ex);
                if (recordFolderFailure)
                {
                    throw;
                }
            }
        }

        // Runs after every retry so that ids collected during the retries still reach the monitor.
        ProcessRemainingDocuments();
    }

    /// <summary>
    /// Returns the root path, depth and flags for an export. A configured DocumentsPath overrides
    /// the argument and marks an alternate root.
    /// </summary>
    private DropboxExportEntries ProcessRootFolder(string documentsPath)
    {
        bool hasAlternateRoot = false;
        if (!string.IsNullOrEmpty(_user.DocumentsPath))
        {
            documentsPath = _user.DocumentsPath;
            if (!documentsPath.StartsWith(string.Empty))
            {
                documentsPath = string.Empty + documentsPath;
            }

            hasAlternateRoot = true;
        }

        // Depth counts path segments after the first: "/Team/Projects/Docs" splits into three
        // segments and gives 2, while "/Team" or an empty path gives 0.
        int folderDepth = documentsPath.Split(['/'], StringSplitOptions.RemoveEmptyEntries).Skip(1).Count();
        bool continueExport = true;
        if (hasAlternateRoot)
        {
            ListFolderEntry item = reader.GetMetadata(documentsPath, true, true);
            // Uses the folder's own shared folder id, or else its parent's, to look up whether it
            // is or sits inside a team folder.
            string sharedFolderId = item?.SharingInfo?.SharedFolderId ?? item?.SharingInfo?.ParentSharedFolderId;
            if (!string.IsNullOrEmpty(sharedFolderId))
            {
                DropboxFolderMetadata folderDetails = reader.GetFolderMetadata(sharedFolderId);
                if (folderDetails != null)
                {
                    item.IsInsideTeamFolder = folderDetails.IsInsideTeamFolder;
                    item.IsTeamFolder = folderDetails.IsTeamFolder;
                }
            }

            if (item == null)
            {
                throw new ArgumentNullException("The root folder metadata was not found.");
            }

            // Only a folder can act as a root; any other tag throws.
            if ("folder".Equals(item.Tag))
            {
                reader.UpdateFolderPath(item, folderDepth);
                RegisterFolder(item);
                // A false result from ProcessDropboxItem for the root makes ProcessDocuments skip
                // the recursive listing.
                if (!ProcessDropboxItem(item))
                {
                    continueExport = false;
                }
            }
            else
            {
                throw new DropboxExporterException("The root folder was not found for export.");
            }
        }

        return new DropboxExportEntries(documentsPath, folderDepth, continueExport, hasAlternateRoot);
    }

    /// <summary>
    /// Rejects unsupported settings before migration. With Exchange Web Services, exactly one of
    /// documents or sites must be enabled. Google and cloud storage imports require documents, and
    /// any other import platform throws.
    /// </summary>
    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {
        if (_configuration.IsExchangeWsImport())
        {
            if (_user.ProcessDocuments && _user.ProcessSites)
            {
                throw new DropboxExporterException("When using Exchange Web Services for migration, sites will not be migrated because EWS does not have access rights to SharePoint.");
            }

            if (!_user.ProcessDocuments && !_user.ProcessSites)
            {
                throw new DropboxExporterException("When using Exchange Web Services for migration, either documents or sites must be enabled for migration");
            }
        }
        else if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) || _configuration.IsCloudStorageImport())
        {
            if (!_user.ProcessDocuments)
            {
                throw new DropboxExporterException("Google documents must be enabled for migration for users and shared drives");
            }
        }
        else
        {
            throw new DropboxExporterException("The Google migration platform is not supported with the export Dropbox Migration.");
        }
    }

    /// <summary>
    /// Runs a full document export. It registers the personal top-level folder, resolves the root,
    /// lists all folders and files through the reader, then processes the remaining ids.
    /// </summary>
    private void ProcessDocuments()
    {
        // A null reader means SetupConfiguration skipped this user, so the id store was never
        // created either and nothing may run.
        if (reader == null)
        {
            return;
        }

        statistics.UpdateStatus("[Exporting personal documents]", Core.MigrationState.Discovering);
        FolderUtils.ProcessTopLevelFolder(
            _configuration,
            _monitor,
            statistics,
            _user,
            Core.DocumentLocationType.Personal,
            null);

        DropboxExportEntries folderEntry = ProcessRootFolder(string.Empty);
        if (folderEntry == null)
        {
            throw new DropboxExporterException("The Folder entries are empty.");
        }

        // The recursive listing runs only if the root was accepted; the remaining ids are
        // processed either way.
        if (folderEntry.ContinueExport)
        {
            DropboxProcessItemArgs args = new(processDropboxItem, processDropboxFolder, false)
            {
                FolderDepth = folderEntry.FolderDepth,
                FolderPath = folderEntry.FolderPath,
                HasAlternateRoot = folderEntry.HasAlternateRoot,
                IsRootItem = true,
            };
            reader.GetUsersFoldersFiles(args);
        }

        ProcessRemainingDocuments();
    }

    /// <summary>
    /// Processes the remaining document ids.
    /// </summary>
    private void ProcessRemainingDocuments()
    {
        // Entries flagged true are sent as folder messages, before the entries flagged false,
        // which are sent as document messages.
        ProcessUniqueItemIds(dropboxIdDictionary.Where(d => (bool)d.Value), true);

        ProcessUniqueItemIds(dropboxIdDictionary.Where(d => !(bool)d.Value), false);

        // Clearing the store lets a later run on the same exporter start without old ids.
        dropboxIdDictionary.Clear();
        permissionCache?.Dispose();
    }

    /// <summary>
    /// Each call gets a new temporary file name. FileSourceStream calls the lambda with its three
    /// arguments, which are forwarded to the reader together with that temp file and 0.
    /// </summary>
    public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
    {
        string tempFileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
        return new FileSourceStream(tempFileName, (d, s, f) => reader.GetDropboxStream(d, s, f, tempFileName, 0));
    }

    /// <summary>
    /// Reads fresh metadata for the location; a missing entry or a missing size both throw, because
    /// item?.Size is null in either case.
    /// </summary>
    public FileHashRefresh GetRefreshedFileSha256(string originalLocation)
    {
        ListFolderEntry item = reader.GetFileInformation(originalLocation);
        if (item?.Size == null)
        {
            throw new DropboxExporterException("The size was not set for the Dropbox entry.");
        }

        return new FileHashRefresh { Hash = item.Hash, FileSize = item.Size.Value };
    }

    /// <summary>
    /// Each id is checked under the key "&lt;id&gt;_&lt;importName&gt;" with count 0, then the
    /// monitor processes its stored ids for the same message type.
    /// </summary>
    private void ProcessUniqueItemIds(IEnumerable<KeyValuePair<string, object>> documentIds, bool isErrorMessageType)
    {
        MessageType messageType = isErrorMessageType ? MessageType.ExportDocumentFolder : MessageType.ExportDocument;
        foreach (KeyValuePair<string, object> documentId in documentIds)
        {
            string countKey = documentId.Key + "_" + _user.ImportName;
            _monitor?.CheckImport(countKey, 0, statistics, messageType, null);
        }

        _monitor?.ProcessStoredIds(statistics, messageType, null);
    }

    /// <summary>
    /// Items that are team folders or lie inside one always count as inherited. For other items,
    /// the parent shared folder id must be present in permissionCaches.
    /// </summary>
    private bool IsPermissionInheritedFromParent(ListFolderEntry metadata)
    {
        if (!metadata.IsInsideTeamFolder && !metadata.IsTeamFolder)
        {
            return permissionCaches.Contains(metadata.SharingInfo?.ParentSharedFolderId);
        }

        return true;
    }

    /// <summary>
    /// Exports one entry with a DropboxItemExporter that is disposed when the method returns. On
    /// success it saves the result, counts a folder or document success and returns true; otherwise
    /// it returns isFileMetadata unchanged.
    /// </summary>
    private bool ProcessFoldersFiles(ListFolderEntry metadata, bool isErrorMessageType, string tagName, bool isFileMetadata, string documentIdParent, bool forced, ItemResultExport exportResult)
    {
        using DropboxItemExporter exporter = new(_configuration, _user, tagName, isErrorMessageType ? MessageType.ExportDocumentFolder : MessageType.ExportDocument, destinationFolderProcessor, permissionCache);
        if (exporter.ProcessDocument(metadata, statistics, isErrorMessageType, documentIdParent, forced, exportResult.FailedItem, dropboxIdDictionary))
        {
            exportResult.Save(true);
            if (isErrorMessageType)
            {
                statistics.DocumentFolderExportSuccess++;
            }
            else
            {
                statistics.DocumentExportSuccess++;
            }

            _logger.Debug("Export succeeded for folder child: {0}", metadata.Name);
            isFileMetadata = true;
        }

        return isFileMetadata;
    }

    /// <summary>
    /// Fills in member emails from the reader's team user map, and only when document sharing is
    /// enabled. Members whose team member id is not in the map keep their current email.
    /// </summary>
    private void GetSendAsUsersSendOnBehalfOf(ListFolderEntry metadata)
    {
        if (metadata.Users != null && _configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None)
        {
            foreach (UserDetail user in metadata.Users)
            {
                if (user.User.TeamMemberId != null)
                {
                    if (reader.TeamUsers.TryGetValue(user.User.TeamMemberId, out string email))
                    {
                        user.User.MemberEmail = email;
                    }
                }
                else
                {
                    _logger.Debug("Team member id was not found for user: {0}", user.User);
                }
            }
        }
    }

    /// <summary>
    /// Builds a standard test user from the configured test export name, with documents enabled, so
    /// that SetupConfiguration creates a reader for it.
    /// </summary>
    public void TestConnection()
    {
        _user = new UserConfiguration(_configuration)
        {
            ExportObjectType = UserType.Standard,
            ProcessDocuments = true,
            ExportName = _configuration.DropboxTestUserNameExport,
            ImportName = _configuration.DropboxTestUserNameExport,
        };

        SetupConfiguration();
    }

    /// <summary>
    /// Uses the reader created by TestConnection and lists from the account root with the test flag
    /// set; the delegates are whatever ProcessAccountCreate last assigned.
    /// </summary>
    public void TestAsUser()
    {
        DropboxProcessItemArgs args = new(processDropboxItem, processDropboxFolder, false)
        {
            FolderDepth = 0,
            FolderPath = string.Empty,
            HasAlternateRoot = false,
            IsRootItem = true,
            IsTestConnection = true,
        };
        reader.GetUsersFoldersFiles(args);
    }

    /// <summary>
    /// Registers the dropbox folder.
    /// </summary>
    /// <param name="item">The item.</param>
    internal void RegisterFolder(ListFolderEntry item)
    {
        // The first entry registered for a normalized path is kept; later duplicates are ignored.
        if (!uniqueFolderPaths.ContainsKey(DropboxExtensions.NormalizePath(item.PathLower)))
        {
            uniqueFolderPaths.Add(DropboxExtensions.NormalizePath(item.PathLower), item);
        }
    }

    /// <summary>
    /// Loads the team folder permissions.
    /// </summary>
    private void LoadTeamFolderPermissions()
    {
        // Any failure is logged as a warning and not thrown, so the export continues without team
        // folder permissions.
        try
        {
            string namespaceId = reader.GetTeamFolderNamespaceId();
            if (string.IsNullOrEmpty(namespaceId))
            {
                _logger.Warn("Failed to get namespace ID for team folder permissions");
                return;
            }

            _logger.Info("Loading permissions for team folder namespace: {0}", namespaceId);
            List<UserDetail> users = GetAllUserMembers(namespaceId);
            List<GroupDetail> groups = GetAllGroupMembers(namespaceId);

            // The cache is initialized only when at least one user or group was found.
            if (users.Any() || groups.Any())
            {
                permissionCache.InitializeTeamFolderMembers(users, groups);
                _logger.Info("Successfully cached {0} users and {1} groups for team folder", users.Count, groups.Count);
            }
            else
            {
                _logger.Warn("No members found for team folder namespace: {0}", namespaceId);
            }
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Failed to load team folder permissions");
        }
    }

    /// <summary>
    /// Gets all user members from the shared folder using Dropbox API with pagination support.
    /// </summary>
    /// <param name="namespaceId">The namespace ID.</param>
    /// <returns>List of all user members.</returns>
    private List<UserDetail> GetAllUserMembers(string namespaceId)
    {
        // Pages through the shared folder members, starting from an empty cursor and stopping when
        // the response returns an empty cursor. If a call fails, the users gathered so far are
        // still deduplicated and returned.
        List<UserDetail> allUsers = [];

        try
        {
            string cursor = string.Empty;

            do
            {
                SharedFolderMembers response = reader.GetSharedFolderMembersRaw(namespaceId, cursor);

                if (response.Users != null)
                {
                    foreach (UserMembershipInfo user in response.Users)
                    {
                        allUsers.Add(new UserDetail
                        {
                            AccessType = new AccessType { Tag = DropboxHelper.GetScopeFromAccessLevel(user.AccessType) },
                            User = new User
                            {
                                TeamMemberId = user.User.TeamMemberId,
                                SameTeam = user.User.SameTeam,
                                AccountId = user.User.AccountId,
                                MemberEmail = user.User.Email,
                            },
                        });
                    }
                }

                cursor = response.Cursor;
            }
            while (!string.IsNullOrEmpty(cursor));

            _logger.Info("Retrieved {0} user members from shared folder", allUsers.Count);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Failed to get all user members for namespace: {0}", namespaceId);
        }

        // Remove duplicates by user identifier (email or team member ID)
        List<UserDetail> distinctUsers = allUsers
            .GroupBy(u => u.User?.MemberEmail ?? u.User?.TeamMemberId)
            .Select(g => g.First())
            .ToList();

        _logger.Debug("After deduplication: {0} unique user members", distinctUsers.Count);
        return distinctUsers;
    }

    /// <summary>
    /// Gets all group members from the shared folder.
    /// </summary>
    /// <param name="namespaceId">The namespace ID.</param>
    /// <returns>List of all group members.</returns>
    private List<GroupDetail> GetAllGroupMembers(string namespaceId)
    {
        // Pages the same raw member listing as GetAllUserMembers, so the member pages are
        // requested again just to read the groups. Groups without an id are skipped, and on
        // failure the groups gathered so far are returned.
        List<GroupDetail> allGroups = [];

        try
        {
            string cursor = string.Empty;
            do
            {
                SharedFolderMembers groupsResponse = reader.GetSharedFolderMembersRaw(namespaceId, cursor);
                if (groupsResponse.Groups != null)
                {
                    foreach (GroupMembershipInfo group in groupsResponse.Groups)
                    {
                        if (!string.IsNullOrEmpty(group.Group?.GroupId))
                        {
                            allGroups.Add(new GroupDetail
                            {
                                AccessType = new AccessType { Tag = DropboxHelper.GetScopeFromAccessLevel(group.AccessType) },
                                Group = new Migrate.Migration.Dropbox.Models.V2.DropboxListMembers.Group
                                {
                                    GroupId = group.Group.GroupId,
                                    GroupName = group.Group.GroupName,
                                    MemberCount = (int)group.Group.MemberCount.Value,
                                    IsOwner = group.Group.IsOwner,
                                    SameTeam = group.Group.SameTeam
                                }
                            });

                            _logger.Debug("Found group member: {0} (ID: {1}) with access: {2}",
                                group.Group.GroupName, group.Group.GroupId, DropboxHelper.GetScopeFromAccessLevel(group.AccessType));
                        }
                    }
                }

                cursor = groupsResponse.Cursor;
            }
            while (!string.IsNullOrEmpty(cursor));
            _logger.Info("Retrieved {0} group members from shared folder", allGroups.Count);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Failed to get group members for namespace: {0}", namespaceId);
        }

        return allGroups;
    }

    /// <summary>
    /// Determines whether [is user owner capability] [the specified member].
    /// </summary>
    /// <param name="member">The member.</param>
    /// <returns>
    ///   <c>true</c> if [is user owner capability] [the specified member]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsUserOwnerCapability(UserDetail member)
    {
        // True only for a member whose access tag is "owner" and whose team member id matches the
        // current user's profile.
        return member.AccessType.Tag.Equals("owner") &&
               member.User.TeamMemberId != null &&
               member.User.TeamMemberId.Equals(reader.UserTeamMemberProfile.Profile.TeamMemberId);
    }

    private bool IsUserCurrentCapability(UserDetail member)
    {
        // Matches the current user by team member id, whatever the access level; members without
        // an id never match.
        return member.User.TeamMemberId != null &&
                       member.User.TeamMemberId.Equals(reader.UserTeamMemberProfile.Profile.TeamMemberId);
    }

    private bool IsUserGroupCapability(GroupDetail member)
    {
        // True when the current user's profile lists the group's id among its groups.
        return reader.UserTeamMemberProfile.Profile.Groups.Contains(member.Group.GroupId);
    }

    /// <summary>
    /// Called for each folder the reader reports; here it is bound to RegisterFolder.
    /// </summary>
    public delegate void ProcessDropboxFolderDelegate(ListFolderEntry item);

    /// <summary>
    /// Called for each item; a false result for the root makes ProcessRootFolder stop the export
    /// below it.
    /// </summary>
    public delegate bool ProcessDropboxItemDelegate(ListFolderEntry item);
}
