/*
 * Wraps Dropbox SDK calls to decide which account an export runs as, and to list and walk folders
 * and files. SetUp must run first: it reads the team-space feature flag and the team member list,
 * validates the admin and export accounts, and builds the MigrationContext (member or admin mode
 * plus a path root) that later listing and sharing calls pass to SdkService. EnvironmentScan reads
 * one page of a listing and processes its entries in parallel, optionally expanding shared-folder
 * and shared-file membership into each entry. GetUsersFoldersFiles pages through a folder and
 * hands each entry to ProcessItem, which can descend into subfolders. SDK metadata is turned into
 * ListFolderEntry objects by BuildFile and CreateFolderEntry.
 */
using Dropbox.Api;
using Dropbox.Api.Common;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
using System;
using System.Reflection;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.EnvironmentScan;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListMembers;
using Newtonsoft.Json;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;
using DropboxListFolder = MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder;

namespace MelveVia.Migrate.Migration.Dropbox.Services
{
    public partial class DropboxServiceBase
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection on the current
        /// method.
        /// </summary>
        static readonly Logger Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.ToString());
        /// <summary>
        /// Ignoring reference loops lets the team member list be serialized for trace logging
        /// without throwing on cyclic object graphs.
        /// </summary>
        static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings {ReferenceLoopHandling = ReferenceLoopHandling.Ignore};

        /// <summary>
        /// Used during the testing process to ensure a page full of rows can be processed by testing each row once. Without this 
        /// we will only test a few of the rows in the set.
        /// </summary>
        public const string EXPORT_IDS = "DropboxIds";
        /// <summary>
        /// Backing field for TeamUsers; SetUp fills it, keyed by team member id with the member's
        /// email as value.
        /// </summary>
        Dictionary<string, string> _TeamUsers;
        /// <summary>
        /// Holds whatever SetUp last built, or whatever a caller assigns; null until one of those
        /// happens.
        /// </summary>
        public Dictionary<string, string> TeamUsers
        {
            get { return _TeamUsers; }
            set { _TeamUsers = value; }
        }

        /// <summary>
        /// Built from the init args in the constructor.
        /// </summary>
        protected DropboxRequest _request;
        /// <summary>
        /// Set by SetUp: the export user's profile in member mode, or the admin's profile in
        /// team-folder mode. The scan reads its TeamMemberId, AccountId and Email when it adds an
        /// owner entry.
        /// </summary>
        protected TeamMemberInfo _userTeamMemberProfile;
        /// <summary>
        /// Supplies the retry count for the retry executer and the page size used by
        /// GetUsersFoldersFiles.
        /// </summary>
        protected Configuration _configuration;
        protected readonly IRetryExecuter RetryExecuter;
        protected readonly IDropboxSdkService SdkService;
        /// <summary>
        /// Caches emails by account id, so an account looked up once by
        /// GetMemberAccountDetailAsTeamAdmin is not fetched from the SDK again.
        /// </summary>
        readonly Dictionary<string, string> _accountIdEmailMap = new Dictionary<string, string>();

        /// <summary>
        /// Records the IsTeamFolder flag passed to the last SetUp; IsTeam exposes it.
        /// </summary>
        bool _bot;
        /// <summary>
        /// Profile found by AdminEmail in SetUp; it must pass ValidateUserTeamMemberInfo in both
        /// modes.
        /// </summary>
        TeamMemberInfo _adminTeamMemberProfile;
        /// <summary>
        /// Null until SetUp assigns it; nearly every SDK call in this class passes it, so those
        /// calls depend on SetUp having run.
        /// </summary>
        MigrationContext _migrationContext;
        /// <summary>
        /// Set from the feature query in SetUp and stamped onto each entry built afterwards.
        /// </summary>
        protected bool _isTeamSpaceAccount;
        protected readonly WebRequestHelper WebRequestHelper;

        public MigrationContext MigrationContext { get => _migrationContext; set => _migrationContext = value; }
        /// <summary>
        /// Reports the team-folder mode chosen in SetUp; false before SetUp runs.
        /// </summary>
        public bool IsTeam
        {
            get
            {
                return _bot;
            }
        }
        /// <summary>
        /// Null until SetUp runs; in team-folder mode it holds the admin's profile, not an export
        /// user's.
        /// </summary>
        public TeamMemberInfo UserTeamMemberProfile
        {
            get { return _userTeamMemberProfile; }
        }
        /// <summary>
        /// Passing null for the SDK service makes the other constructor create one through the
        /// factory.
        /// </summary>
        protected DropboxServiceBase(IDropboxServiceInitArgs dropboxServiceInitArgs)
            : this(dropboxServiceInitArgs, null)
        {
        }
        /// <summary>
        /// Throws when the init args or their Configuration are null. The sdkService parameter
        /// allows an existing service to be injected; no Dropbox account data is read here, as that
        /// happens in SetUp.
        /// </summary>
        protected DropboxServiceBase(IDropboxServiceInitArgs dropboxServiceInitArgs, IDropboxSdkService sdkService)
        {
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs, nameof(dropboxServiceInitArgs));
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs.Configuration, nameof(dropboxServiceInitArgs.Configuration));

            _configuration = dropboxServiceInitArgs.Configuration;
            _request = new DropboxRequest(dropboxServiceInitArgs);
            // Retries follow the count set in configuration; the other two values are passed to
            // the executer unchanged.
            RetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(_configuration.DropboxRetryCountExport, 400, 10000));
            // An injected SDK service takes priority; otherwise the factory builds one from the
            // same init args.
            SdkService = sdkService ?? new DropboxServiceFactory().CreateDropboxSdkService(dropboxServiceInitArgs);
            WebRequestHelper = new WebRequestHelper(_configuration);
        }

        /// <summary>
        /// Resolves accounts and builds MigrationContext; each validation failure throws
        /// DropboxExporterException, and exceptions from the SDK calls propagate unchanged. It must
        /// run before any listing or metadata call.
        /// </summary>
        public void SetUp(DropboxServiceInitArgs dropboxServiceInitArgs)
        {
            var dropboxTeamSpaceFeatureResult = SdkService.GetFeatures(new List<Feature> { Feature.HasTeamSharedDropbox.Instance });
            // The feature counts as enabled if any returned value reports it; an empty result
            // leaves it false.
            _isTeamSpaceAccount = dropboxTeamSpaceFeatureResult.Values.Any(a => a.IsHasTeamSharedDropbox);
            Logger.Info("Team space feature enabled status: {0}", _isTeamSpaceAccount);

            var teamMembers = SdkService.GetTeamList();
            // The whole team list is serialized only for trace output, which can be large on big
            // teams.
            Logger.Trace("SetUp() result of GetTeamList() is \"{0}\"", JsonConvert.SerializeObject(teamMembers, Newtonsoft.Json.Formatting.None, JsonSerializerSettings));

            // ToDictionary throws if two members share a team member id, and a member with a null
            // Profile causes a null reference here.
            TeamUsers = teamMembers.ToDictionary(a => a.Profile.TeamMemberId, a => a.Profile.Email);

            // Verify the provided export user is valid.
            if (!dropboxServiceInitArgs.IsTeamFolder)
            {
                // Email matching ignores case; members without a profile or email evaluate to
                // false through the null-conditional chain and never match.
                var exportUser = teamMembers.FirstOrDefault(a => a?.Profile?.Email?.Equals(dropboxServiceInitArgs.ExportUserEmail, StringComparison.OrdinalIgnoreCase) ?? false)?.Profile?.TeamMemberId;

                if (string.IsNullOrEmpty(exportUser))
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.ExportUserEmail}\" is not a valid account.");
                }
            }

            // The admin is looked up and validated in both modes, so AdminEmail must always name a
            // member with Profile, Groups and Role set, even for a single-user export.
            _adminTeamMemberProfile = teamMembers.FirstOrDefault(a => a?.Profile?.Email?.Equals(dropboxServiceInitArgs.AdminEmail, StringComparison.OrdinalIgnoreCase) ?? false);
            ValidateUserTeamMemberInfo(dropboxServiceInitArgs.AdminEmail, _adminTeamMemberProfile);

            // Team-folder mode runs as the admin against a namespace; member mode runs as the
            // export user against that user's own folder.
            _bot = dropboxServiceInitArgs.IsTeamFolder;
            if (!_bot)
            {
                // Member mode: the export user's own profile becomes the user profile.
                _userTeamMemberProfile = teamMembers.FirstOrDefault(a => a?.Profile?.Email?.Equals(dropboxServiceInitArgs.ExportUserEmail, StringComparison.OrdinalIgnoreCase) ?? false);
                ValidateUserTeamMemberInfo(dropboxServiceInitArgs.ExportUserEmail, _userTeamMemberProfile);
                var exportMemberId = _userTeamMemberProfile?.Profile?.TeamMemberId;
                if (string.IsNullOrEmpty(exportMemberId))
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.ExportUserEmail} is not a valid account.");
                }
                // In member mode the export user does not need to be a team admin; only a missing
                // admin value is rejected.
                if (_userTeamMemberProfile?.Role?.IsTeamAdmin == null)
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.ExportUserEmail} is not a valid account.");
                }
                // The member folder id becomes the path root, so paths in later calls resolve from
                // the user's own folder.
                var memberFolderId = _userTeamMemberProfile?.Profile?.MemberFolderId;
                if (string.IsNullOrEmpty(memberFolderId))
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.ExportUserEmail} is not a valid account.");
                }

                // We don't have to worry about elevated rights here, rather we can query precisely for the data we want
                this.MigrationContext = new MigrationContext(Context.AsMember, exportMemberId)
                {
                    // See https://www.dropbox.com/developers/reference/path-root-header-modes
                    PathRoot = new PathRoot.Root(memberFolderId)
                };
            }
            else
            {
                // In team-folder mode the admin's profile serves as the user profile, so the owner
                // entry added during a scan names the admin.
                _userTeamMemberProfile = teamMembers.FirstOrDefault(a => a?.Profile?.Email?.Equals(dropboxServiceInitArgs.AdminEmail, StringComparison.OrdinalIgnoreCase) ?? false);
                ValidateUserTeamMemberInfo(dropboxServiceInitArgs.ExportUserEmail, _userTeamMemberProfile);

                var adminMemberId = _adminTeamMemberProfile?.Profile?.TeamMemberId;
                if (string.IsNullOrEmpty(adminMemberId))
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.AdminEmail} is not a valid account.");
                }
                // The admin must be a team admin here; a missing value and a false value give
                // different messages.
                if (_adminTeamMemberProfile?.Role?.IsTeamAdmin == null)
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.AdminEmail} is not a valid account.");
                }
                if (_adminTeamMemberProfile?.Role?.IsTeamAdmin == false)
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.AdminEmail} does not have permission to process this account.");
                }

                // Get the namespaces for this team
                var namespaces = SdkService.GetNamespacesList().Where(a => a.Name.Equals(dropboxServiceInitArgs.ExportUserEmail, StringComparison.OrdinalIgnoreCase)).ToList();

                // The namespaces were filtered to those whose name equals the ExportUserEmail
                // value, ignoring case, so in this mode that value carries the namespace's name.
                string namespaceId;

                // When more than one team-folder namespace matches, only the first in the returned
                // order is used.
                if (dropboxServiceInitArgs.IsTeamFolder)
                {
                    Logger.Trace("SetUp() Team folder specified, getting team folder namespace, count = {0}", namespaces.Count(x => x.NamespaceType.IsTeamFolder));

                    // Assume they want the team folder
                    namespaceId = namespaces.FirstOrDefault(x => x.NamespaceType.IsTeamFolder)?.NamespaceId;
                }
                else
                {
                    // Assume they want the first one - not sure if we can do better here
                    namespaceId = namespaces.FirstOrDefault()?.NamespaceId;
                }

                // No matching namespace stops setup, because the path root below needs a namespace
                // id.
                if (string.IsNullOrEmpty(namespaceId))
                {
                    throw new DropboxExporterException($"{dropboxServiceInitArgs.ExportUserEmail} does not have a namespace in Dropbox.");
                }

                // Admin mode uses the namespace as path root, so later calls resolve paths inside
                // that namespace.
                this.MigrationContext = new MigrationContext(Context.AsAdmin, adminMemberId)
                {
                    PathRoot = new PathRoot.NamespaceId(namespaceId)
                };
            }
        }

        /// <summary>
        /// Checks run in order and the first missing part decides the message: a null member, then
        /// Profile, then Profile.Groups, then Role.
        /// </summary>
        void ValidateUserTeamMemberInfo(string email, TeamMemberInfo memberInfo)
        {
            if (memberInfo == null)
            {
                throw new DropboxExporterException($"{email}\" is not a valid account.");
            }

            if (memberInfo.Profile == null)
            {
                throw new DropboxExporterException($"{email}\" does not have a Profile member in Dropbox.");
            }

            if (memberInfo.Profile.Groups == null)
            {
                throw new DropboxExporterException($"{email}\" does not have a Groups member in Dropbox.");
            }

            if (memberInfo.Role == null)
            {
                throw new DropboxExporterException($"{email}\" does not have a Role member in Dropbox.");
            }
        }

        /// <summary>
        /// Scan the entire user space and record all folders and files found. If processPermissions is true we also scan to find users and groups that have access to specific file / folder structures.
        /// </summary>
        public DropboxEnvironmentScanResults EnvironmentScan(ListFolderArg folderArg, bool processPermissions, string cursor = null)
        {
            // Same as the overload below, with no way to cancel.
            return EnvironmentScan(folderArg, processPermissions, System.Threading.CancellationToken.None, cursor);
        }
        /// <summary>
        /// Reads one page only; a caller continues by passing the returned Cursor back in while
        /// HasMore is true. Any failure, including cancellation, is logged and rethrown as
        /// DropboxExporterException carrying the original message.
        /// </summary>
        public DropboxEnvironmentScanResults EnvironmentScan(ListFolderArg folderArg, bool processPermissions, CancellationToken cancellationToken, string cursor = null)
        {
            try
            {
                Logger.Debug("EnvironmentScan() started");
                // This result object is shared by the parallel workers below, which add to its
                // Folders and Files only under _locker.
                var environmentScanResults = new DropboxEnvironmentScanResults();
                
                // list the files and folders, note we DO NOT process permissions here, this is just reading the volume
                var folderResult = GetFolderEntries(folderArg, cursor, out var entries);

                // Process these entries entries and add all folders and files found to the scan results
                Parallel.ForEach(entries, new ParallelOptions { CancellationToken = cancellationToken }, entry => ProcessEnvironmentScanResults(environmentScanResults, entry, processPermissions));

                // Are there more entries
                environmentScanResults.HasMore = folderResult.HasMore;
                // The cursor is returned so the next call resumes after this page.
                environmentScanResults.Cursor = folderResult.Cursor;

                return environmentScanResults;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error identifying users and groups information: {0}", ex.Message);
                // Only the message of the caught exception is carried into the new exception; the
                // logged warning keeps the full exception.
                throw new DropboxExporterException($"Problem encountered while trying to process staging results and match list of users and groups to files and folders: {ex.Message}");
            }
        }

        /// <summary>
        /// Helper method to execute the query for folder and file data.
        /// 
        /// As a result any object returned in the 'ListFolderResult' is not fully hydrated in terms of folder & file contents which need to be fetched as follow on calls, 
        /// but do contain list of users and or groups if the folderArg settings have been configured toe ensure this data is there.
        /// </summary>
        ListFolderResult GetFolderEntries(ListFolderArg folderArg, string cursor, out List<ListFolderEntry> allEntries)
        {
            // Listing runs under the MigrationContext from SetUp, so the path root chosen there
            // decides where folderArg.Path resolves.
            var result = SdkService.ListFolderResult(this.MigrationContext, folderArg, cursor);

            // Receives converted entries only; deleted entries are left out.
            allEntries = new List<ListFolderEntry>();

            // Process this batch of files - add all folders and files
            foreach (var entry in result.Entries)
            {
                // Skip deleted files and folders
                if (entry.IsDeleted)
                {
                    // Deleted entries are logged at trace level and left out of the output list.
                    Logger.Trace("EnvironmentScan(): Deleted file/folder being ignored. Should normally purge from database, ({0})", entry.PathLower);
                    continue;
                }

                // Any entry that is neither deleted nor a folder is treated as a file and
                // converted with AsFile.
                allEntries.Add(entry.IsFolder ? CreateFolderEntry(entry.AsFolder) : BuildFile(entry.AsFile));
            }

            if (result == null)
            {
                throw new DropboxExporterException("Failed to retrieve results from Dropbox in a timely manner.");
            }

            // Callers read HasMore and Cursor from the raw result and the entries from the out
            // list.
            return result;
        }

        /// <summary>
        /// Helper method to process all environment scan results and build a collection of processed records
        /// </summary>
        void ProcessEnvironmentScanResults(DropboxEnvironmentScanResults environmentScanResults, ListFolderEntry entry, bool processPermissions)
        {
            // Runs on Parallel.ForEach worker threads, so every write to the shared scan results
            // is made under _locker.
            try
            {
                string teamFolderNamespaceId;
                DropboxFolderMetadata metadata = null;
                // Folders are told apart from files by the tag set when CreateFolderEntry or
                // BuildFile built the entry.
                if (DropboxHelper.FOLDER_METADATA.Equals(entry.Tag))
                {
                    Logger.Debug("EnvironmentScan() Processing: Folder ({0})", entry.PathLower);

                    // Determine if this is a folder that needs to be queried for member access information
                    if (entry.SharingInfo != null)
                    {
                        // We need to extract the shard folder id, just need top level info to ascertain if we need to expand team members
                        teamFolderNamespaceId = string.Empty;
                        // The folder's own shared id is preferred, then its parent's; with
                        // neither, the id stays an empty string.
                        if (entry.SharingInfo.SharedFolderId != null)
                        {
                            teamFolderNamespaceId = entry.SharingInfo.SharedFolderId;
                        }
                        else if (entry.SharingInfo.ParentSharedFolderId != null)
                        {
                            teamFolderNamespaceId = entry.SharingInfo.ParentSharedFolderId;
                        }

                        // Logging to establish why the getting of shared folder members is being invoked
                        if (processPermissions)
                        {
                            // Authorization depends only on whether the shared id equals the path
                            // root value: the namespace id in admin mode, or the member folder id
                            // in member mode.
                            bool teamMemberProcessingAuthorized = false;

                            if (this.MigrationContext.PathRoot.IsNamespaceId && this.MigrationContext.PathRoot.AsNamespaceId.Value.Equals(teamFolderNamespaceId))
                            {
                                teamMemberProcessingAuthorized = true;
                            }
                            else if (this.MigrationContext.PathRoot.IsRoot && this.MigrationContext.PathRoot.AsRoot.Value.Equals(teamFolderNamespaceId))
                            {
                                teamMemberProcessingAuthorized = true;
                            }

                            // The format arguments are out of order on purpose: {2} is the
                            // authorization flag and {1} is the path.
                            Logger.Debug("EnvironmentScan() Will process '{0}' for team membership expansion ... ProcessingAuthorized='{2}', '{1}'", teamFolderNamespaceId, entry.PathLower, teamMemberProcessingAuthorized);

                            // Members are expanded whatever the authorization flag says; the flag
                            // only controls the owner entry added below.
                            ExpandSharedFolderUsers(teamFolderNamespaceId, entry);
                            Logger.Debug("EnvironmentScan() Processed to include '{0}' users ('{1}')", entry.Users?.Count ?? 0, entry.Users != null ? string.Join(", ", entry.Users.Select(a => $"{a.User.MemberEmail ?? a.User.TeamMemberId}:{a.AccessType.Tag}")) : "NONE");

                            // The owner entry is added only in team-folder mode and only for the
                            // folder whose shared id is the path root namespace.
                            if (teamMemberProcessingAuthorized && IsTeam)
                            {
                                // Include ourselves on the list of users to assign permissions to so ownership is assigned to the )parent account, this will then pass thru during processing and add ownership new folders
                                // Apply writer Access to the export user to ensure the folder is idempotent
                                entry.Users.Add(new UserDetail
                                {
                                    AccessType = new AccessType
                                    {
                                        Tag = "owner"
                                    },
                                    User = new User
                                    {
                                        TeamMemberId = _userTeamMemberProfile.Profile.TeamMemberId,
                                        SameTeam = true,
                                        AccountId = _userTeamMemberProfile.Profile.AccountId,
                                        MemberEmail = _userTeamMemberProfile.Profile.Email
                                    }
                                });

                                // Logs the profile email that was just added as owner.
                                Logger.Debug("EnvironmentScan() Applied new permissions exporting user '{0}' to be the owner of new folders", _userTeamMemberProfile.Profile.Email);
                            }
                        }

                        // Add folder metadata so we know if inside a team folder
                        metadata = GetFolderMetadata(teamFolderNamespaceId);
                        // Metadata is fetched for every shared folder, even when the id is empty.
                        // Members are expanded again only when permissions were not processed
                        // above, because each expansion appends to the entry's lists and running
                        // both would add every member twice.
                        if (metadata != null && !metadata.IsInherit && metadata.IsInsideTeamFolder)
                        {
                            if (!string.IsNullOrEmpty(teamFolderNamespaceId) && !processPermissions)
                            {
                                Logger.Debug("EnvironmentScan() Processing: {0} folder for inheritance..", teamFolderNamespaceId);
                                ExpandSharedFolderUsers(teamFolderNamespaceId, entry);
                                Logger.Debug("EnvironmentScan() Processed without permissions: {0} users, {1} groups", entry.Users?.Count ?? 0, entry.Groups?.Count ?? 0);
                            }
                        }
                    }

                    // Folders are recorded together with the metadata fetched above, which stays
                    // null for folders without sharing info.
                    lock (_locker)
                    {
                        environmentScanResults.Folders.Add(new DropboxEnvironmentScanFolderItem { Entry = entry, Metadata = metadata });
                    }
                }
                else if (DropboxHelper.FILE_METADATA.Equals(entry.Tag))
                {
                    // Files are expanded only when permissions are requested and the listing
                    // flagged explicit shared members.
                    if (processPermissions)
                    {
                        if (entry.HasExplicitSharedMembers)
                        {
                            Logger.Debug("EnvironmentScan() Processing: File ({0}) has explicit shared members", entry.PathLower);
                            ExpandSharedFileUsers(entry);
                        }
                    }

                    // Thread safe collection is supposed to handle this, but our tests show otherwise, so implement classic lock to ensure safety
                    lock (_locker)
                    {
                        environmentScanResults.Files.Add(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Problem encountered while creating list of top level files and folders within root folder: {0}", ex.Message);
                // Rethrown so Parallel.ForEach gathers it into an AggregateException, which
                // EnvironmentScan then wraps.
                throw;
            }
        }

        /// <summary>
        /// Guards the Folders and Files collections of the scan results during parallel processing.
        /// </summary>
        readonly object _locker = new object();

        /// <summary>
        /// Asks the SDK for the shared folder's metadata and keeps the mapped access scope plus the
        /// team-folder and inheritance flags; failures are logged and rethrown.
        /// </summary>
        public DropboxFolderMetadata GetFolderMetadata(string sharedFolderId)
        {
            try
            {
                var metadata = SdkService.GetFolderMetadata(this.MigrationContext, sharedFolderId);
                return new DropboxFolderMetadata
                {
                    AccessType = DropboxHelper.GetScopeFromAccessLevel(metadata.AccessType),
                    IsInsideTeamFolder = metadata.IsInsideTeamFolder,
                    IsTeamFolder = metadata.IsTeamFolder,
                    IsInherit = metadata.AccessInheritance.IsInherit
                };
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error identifying sharing information: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Pages through dropboxProcessItem.FolderPath and passes each entry to ProcessItem. For a
        /// test connection only the first page is read and nothing is processed. Any failure is
        /// logged and rethrown as DropboxExporterException.
        /// </summary>
        public void GetUsersFoldersFiles(DropboxProcessItemArgs dropboxProcessItem)
        {
            ListFolderResult results;

            try
            {
                // dropboxProcessItem has extra info other than just the File node.
                bool hasMore = true;

                Logger.Debug("GetUsersFoldersFiles() fetching folders starting at root.");

                // The page size comes from DropboxMaximumResultsPerRequestExport in configuration.
                var listFolderArgs = new ListFolderArg(dropboxProcessItem.FolderPath,
                    false,
                    true,
                    false,
                    true,
                    false,
                    (uint?)_configuration.DropboxMaximumResultsPerRequestExport,
                    null,
                    null,
                    true,
                    false);

                // Always start with empty cursor
                var cursor = string.Empty;

                // Loops until the listing reports no more pages, passing each page's cursor into
                // the next call.
                do
                {
                    results = GetFolderEntries(listFolderArgs, cursor, out var entries);


                    // A test connection stops after the first page is read, before any entry is
                    // processed.
                    if (dropboxProcessItem.IsTestConnection) // The break will only be executed on the first loop through the do-while.
                    {
                        break; // No more drilling down.
                    }

                    // A null result ends the walk with an exporter exception.
                    if (results == null)
                    {
                        throw new DropboxExporterException("Failed to retrieve results from Dropbox in a timely manner.");
                    }

                    // Process this batch of files
                    foreach (var entry in entries.ToList())
                    {
                        // Entries carry the team-space flag from SetUp.
                        entry.IsTeamSpace = _isTeamSpaceAccount;

                        // Each entry gets its own args with the recursive flag set, so ProcessItem
                        // descends into every folder whose delegate call returns true.
                        var fileProcessingArgs = new DropboxProcessItemArgs(dropboxProcessItem.ProcessItem, dropboxProcessItem.ProcessFolder, true)
                        {
                            Entry = entry,
                            FolderPath = dropboxProcessItem.FolderPath,
                            HasAlternateRoot = dropboxProcessItem.HasAlternateRoot ,
                            FolderDepth = dropboxProcessItem.FolderDepth,
                            IsRootItem = dropboxProcessItem.IsRootItem
                        };

                        // ProcessItem can call back into this method for a subfolder, so the walk
                        // is depth first: a subfolder is fully listed before the next entry on
                        // this page.
                        ProcessItem(fileProcessingArgs);
                    }

                    // The cursor from this page starts the next request.
                    cursor = results.Cursor;

                    // HasMore is only ever cleared here; there is no other way out of the loop
                    // apart from a test connection or an exception.
                    if (results.HasMore == false)
                    {
                        hasMore = false;
                    }

                    // The entry count logged is for this page only.
                    Logger.Debug("GetUsersFoldersFiles() fetched {0} entries. Cursor = {1}", entries.Count, results.Cursor);
                } while (hasMore);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error identifying users and groups information: {0}", ex.Message);
                // Only the message of the caught exception is carried into the new exception; the
                // warning above logs the full exception.
                throw new DropboxExporterException($"Problem encountered while trying to process staging results and match list of users and groups to files and folders: {ex.Message}");
            }
        }

        /// <summary>
        /// Maps SDK file metadata onto the exporter's entry. ClientModified is always null, a
        /// missing explicit-shared-members flag becomes false, and the size is cast to long.
        /// Sharing info is kept only when present, with ReadOnly defaulting to false.
        /// </summary>
        protected DropboxListFolder.ListFolderEntry BuildFile(FileMetadata file)
        {
            DropboxListFolder.SharingInfo sharingInfo = null;
            if (file.SharingInfo != null)
            {
                sharingInfo = new DropboxListFolder.SharingInfo()
                {
                    ParentSharedFolderId = file.SharingInfo?.ParentSharedFolderId,
                    ReadOnly = file.SharingInfo?.ReadOnly ?? false
                };
            }

            // The tag set here is how the rest of the class recognizes a file entry.
            return new ListFolderEntry
            {
                ClientModified = null,
                Id = file.Id,
                PathDisplay = file.PathDisplay,
                PathLower = file.PathLower,
                Name = file.Name,
                SharingInfo = sharingInfo,
                HasExplicitSharedMembers = file.HasExplicitSharedMembers ?? default,
                IsDownloadable = file.IsDownloadable,
                Size = (long)file.Size,
                ServerModified = file.ServerModified,
                Rev = file.Rev,
                Tag = DropboxHelper.FILE_METADATA,
                IsTeamSpace = _isTeamSpaceAccount,
            };
        }

        /// <summary>
        /// Maps SDK folder metadata onto the exporter's entry. Sharing info is copied only when
        /// present, with NoAccess and ReadOnly defaulting to false, and the entry is tagged as a
        /// folder.
        /// </summary>
        DropboxListFolder.ListFolderEntry CreateFolderEntry(FolderMetadata metadata)
        {
            var sharingInfo = metadata.SharingInfo != null ? new DropboxListFolder.SharingInfo()
            {
                NoAccess = metadata.SharingInfo?.NoAccess ?? false,
                ParentSharedFolderId = metadata.SharingInfo?.ParentSharedFolderId,
                ReadOnly = metadata.SharingInfo?.ReadOnly ?? false,
                SharedFolderId = metadata.SharingInfo?.SharedFolderId
            } : null;

            return new ListFolderEntry
            {
                ClientModified = null,
                Id = metadata.Id,
                PathDisplay = metadata.PathDisplay,
                PathLower = metadata.PathLower,
                Name = metadata.Name,
                SharingInfo = sharingInfo,
                IsTeamSpace = _isTeamSpaceAccount,
                Tag = DropboxHelper.FOLDER_METADATA
            };
        }

        /// <summary>
        /// Builds the entry's full path and runs the item delegate. A folder whose delegate call
        /// returns true is passed to ProcessFolder and, when the args are recursive, listed under
        /// its full path; files are never descended into.
        /// </summary>
        public void ProcessItem(DropboxProcessItemArgs dropboxProcessItemArgs)
        {
            string file = ProcessFileOrFolder(dropboxProcessItemArgs.FolderPath, dropboxProcessItemArgs.Entry, dropboxProcessItemArgs.ProcessItem, out bool doMore, dropboxProcessItemArgs.FolderDepth);

            // A folder whose processing succeeded is registered, and, in a recursive walk, listed
            // in turn under its full path.
            if (doMore && DropboxHelper.FOLDER_METADATA.Equals(dropboxProcessItemArgs.Entry.Tag))
            {
                dropboxProcessItemArgs.ProcessFolder(dropboxProcessItemArgs.Entry);
                if (dropboxProcessItemArgs.Recursive)
                {
                    // The child args are not recursive, but GetUsersFoldersFiles builds recursive
                    // args for each entry it lists, so the descent continues through every level.
                    GetUsersFoldersFiles(new DropboxProcessItemArgs(dropboxProcessItemArgs.ProcessItem, dropboxProcessItemArgs.ProcessFolder, false)
                    {
                        FolderPath = file,
                        FolderDepth = dropboxProcessItemArgs.FolderDepth,
                        HasAlternateRoot = dropboxProcessItemArgs.HasAlternateRoot,
                    });
                }
            }
        }

        /// <summary>
        /// Joins lastFolder and the entry name into a path starting with a slash. For example, "/a"
        /// and "b" give "/a/b"; "/" and "b" give "/b"; an empty lastFolder with "b" gives "b" and
        /// then "/b". Folder entries have their own path trimmed before the delegate runs.
        /// </summary>
        string ProcessFileOrFolder(string lastFolder, ListFolderEntry entry, DropboxUserExporter.ProcessDropboxItemDelegate processItem,
            out bool doMore, int subtractFolderDepth)
        {
            // With no delegate, doMore stays true, so folders are always descended into.
            doMore = true;

            string file = lastFolder;
            if (!string.IsNullOrEmpty(file) && !lastFolder.Equals("/"))
            {
                file += "/";
            }
            file += entry.Name;

            if (DropboxHelper.FOLDER_METADATA.Equals(entry.Tag))
            {
                // This changes the entry itself, so the delegate and ProcessFolder see the trimmed
                // path, not the one the listing returned.
                UpdateFolderPath(entry, subtractFolderDepth);
            }

            if (!file.StartsWith("/"))
            {
                file = "/" + file;
            }

            if (processItem != null)
            {
                // The delegate's return value decides whether ProcessItem registers and descends
                // into a folder.
                doMore = processItem(entry);
            }
            return file;
        }

        /// <summary>
        /// Returns one more than the value passed in; the caller's variable is not changed.
        /// </summary>
        private int IncrementLevel(int level)
        {
            return ++level;
        }

        /// <summary>
        /// Method to correct the folder path if a root path has been configured. 
        /// By altering the path directly we reduce the levels of querying required to perform an export.
        /// </summary>
        /// <param name="entry">Entry to be updated</param>
        /// <param name="folderDepth">Path/folder depth to be removed</param>
        public void UpdateFolderPath(ListFolderEntry entry, int folderDepth)
        {
            // Drops the first folderDepth path segments. For example, PathDisplay
            // "/Team/Projects/Docs" with depth 1 splits into Team, Projects and Docs, keeps
            // "Projects/Docs", and then passes it through NormalizePath. A null PathDisplay gives
            // an empty segment list.
            ThrowIf.Argument.IsNull(entry, nameof(entry));

            var split = entry.PathDisplay?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>(0);
            // RemoveRange throws when folderDepth is negative or greater than the number of
            // segments, so the depth must not exceed the entry's path length.
            split.RemoveRange(0, folderDepth);
            var path = DropboxExtensions.NormalizePath(string.Join("/", split));
            entry.PathDisplay = path;
            // PathLower is rebuilt from the trimmed display path, so both stay consistent.
            entry.PathLower = path.ToLower();
        }

        /// <summary>
        /// Appends one UserDetail per member, with the access level mapped to a scope tag. When a
        /// member's User is null, its ids and email are null and SameTeam is false.
        /// </summary>
        static void ProcessDropboxUsersWithAccessType(ListFolderEntry entry, IList<UserFileMembershipInfo> users)
        {
            foreach (var user in users)
            {
                entry.Users.Add(new UserDetail
                {
                    AccessType = new AccessType
                    {
                        Tag = DropboxHelper.GetScopeFromAccessLevel(user.AccessType)
                    },
                    User = new User
                    {
                        TeamMemberId = user.User?.TeamMemberId,
                        SameTeam = user.User?.SameTeam ?? false,
                        AccountId = user.User?.AccountId,
                        MemberEmail = user.User?.Email
                    }
                });
            }
        }

        /// <summary>
        /// Appends one InviteeDetail per invitee; invitees not identified by email are recorded
        /// with an empty email.
        /// </summary>
        static void ProcessDropboxInvitees(ListFolderEntry entry, IList<InviteeMembershipInfo> invitees)
        {
            foreach (var invitee in invitees)
            {
                var dropboxInvitee = new Invitee
                {
                    Email = invitee.Invitee.IsEmail ? invitee.Invitee.AsEmail.Value : string.Empty
                };
                entry.Invitees.Add(new InviteeDetail
                {
                    AccessType = new AccessType
                    {
                        Tag = DropboxHelper.GetScopeFromAccessLevel(invitee.AccessType)
                    },
                    Invitee = new Invitee { Email = dropboxInvitee.Email }
                });
            }
        }

        /// <summary>
        /// Appends one GroupDetail per group, copying group fields and using the SDK union values'
        /// string form as tags. A missing member count becomes 0.
        /// </summary>
        static void ProcessDropboxGroupsWithAccessType(ListFolderEntry entry, IList<GroupMembershipInfo> groups)
        {
            foreach (var group in groups)
            {
                entry.Groups.Add(new GroupDetail
                {
                    AccessType = new AccessType
                    {
                        Tag = DropboxHelper.GetScopeFromAccessLevel(group.AccessType)
                    },
                    Group = new Group
                    {
                        GroupId = group.Group.GroupId,
                        GroupManagementType = new GroupManagementType
                        {
                            Tag = group.Group.GroupManagementType.ToString()
                        },
                        GroupType = new GroupType
                        {
                            Tag = group.Group.GroupType.ToString()
                        },
                        GroupName = group.Group.GroupName,
                        IsOwner = group.Group.IsOwner,
                        MemberCount = (int) (group.Group.MemberCount ?? 0),
                        SameTeam = group.Group.SameTeam
                    }
                });
            }
        }

        /// <summary>
        /// Users outside the team that carry a team member id not yet in the cache trigger an
        /// account lookup, and the email found is cached by account id. Any other user takes its
        /// email from the cache when its account id is present. Users with no User are skipped.
        /// </summary>
        void GetMemberAccountDetailAsTeamAdmin(IList<UserDetail> memberDetails)
        {
            foreach (UserDetail item in memberDetails)
            {
                if (item.User == null)
                {
                    continue;
                }

                if ((!item.User.SameTeam) && !string.IsNullOrEmpty(item.User.TeamMemberId) && !_accountIdEmailMap.ContainsKey(item.User.TeamMemberId))
                {
                    // The lookup always runs under a new member context with a fixed id, not the
                    // current MigrationContext.
                    var teamMemberInfo = SdkService.GetCurrentAccount(new MigrationContext(Context.AsMember, "dbmid:ADD_FC_BUSINESS_ID"));

                    if (teamMemberInfo?.Email != null)
                    {
                        item.User.MemberEmail = teamMemberInfo.Email;
                    }

                    if (!_accountIdEmailMap.ContainsKey(item.User.AccountId))
                    {
                        _accountIdEmailMap.Add(item.User.AccountId, teamMemberInfo?.Email);
                    }

                    continue;
                }

                if (!string.IsNullOrEmpty(item.User.AccountId) && _accountIdEmailMap.TryGetValue(item.User.AccountId, out string value))
                {
                    item.User.MemberEmail = value;
                }
            }
        }

        #region Internal Helper Methods

        /// <summary>
        /// Returns the folder's own shared id, then its parent's, or null when neither is set or
        /// there is no sharing info.
        /// </summary>
        string GetSharedFolder(ListFolderEntry entry)
        {
            if (entry.SharingInfo == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(entry.SharingInfo.SharedFolderId))
            {
                return entry.SharingInfo.SharedFolderId;
            }

            return !string.IsNullOrEmpty(entry.SharingInfo.ParentSharedFolderId) ? entry.SharingInfo.ParentSharedFolderId : null;
        }

        /// <summary>
        /// Make account calls to get Members, Groups or Invitees from folders
        /// </summary>
        void ExpandSharedFolderUsers(string sharedFolderId, ListFolderEntry entry)
        {
            // Reads the first page with user details, then keeps requesting with the returned
            // cursor until it is empty. Every page's users, invitees and groups are appended to
            // the entry, so the entry's lists must already exist.
            var sharedFolderMembersResult = GetSharedFolderMembers(sharedFolderId, getUserDetails: true);

            ProcessDropboxUsersWithAccessType(entry, sharedFolderMembersResult.Users);
            ProcessDropboxInvitees(entry, sharedFolderMembersResult.Invitees);
            ProcessDropboxGroupsWithAccessType(entry, sharedFolderMembersResult.Groups);

            while (!string.IsNullOrEmpty(sharedFolderMembersResult.Cursor))
            {
                sharedFolderMembersResult = GetSharedFolderMembers(sharedFolderId, sharedFolderMembersResult.Cursor, true);

                ProcessDropboxUsersWithAccessType(entry, sharedFolderMembersResult.Users);
                ProcessDropboxInvitees(entry, sharedFolderMembersResult.Invitees);
                ProcessDropboxGroupsWithAccessType(entry, sharedFolderMembersResult.Groups);
            }
        }

        /// <summary>
        /// Make account calls to get Members from files
        /// </summary>
        void ExpandSharedFileUsers(ListFolderEntry entry)
        {
            // Files are looked up by the entry's Id and without user details; paging follows the
            // same cursor loop as for folders.
            var sharedFolderMembersResult = GetSharedFolderMembers(entry.Id, getUserDetails: false);

            ProcessDropboxUsersWithAccessType(entry, sharedFolderMembersResult.Users);
            ProcessDropboxInvitees(entry, sharedFolderMembersResult.Invitees);
            ProcessDropboxGroupsWithAccessType(entry, sharedFolderMembersResult.Groups);

            while (!string.IsNullOrEmpty(sharedFolderMembersResult.Cursor))
            {
                sharedFolderMembersResult = GetSharedFolderMembers(entry.Id, sharedFolderMembersResult.Cursor, false);

                ProcessDropboxUsersWithAccessType(entry, sharedFolderMembersResult.Users);
                ProcessDropboxInvitees(entry, sharedFolderMembersResult.Invitees);
                ProcessDropboxGroupsWithAccessType(entry, sharedFolderMembersResult.Groups);
            }
        }

        #endregion

        /// <summary>
        /// Reads one entry's metadata under the current MigrationContext and converts it. Members
        /// are expanded for shared folders and for files flagged with explicit shared members,
        /// unless the flags turn that off. A path lookup error becomes DropboxExporterException
        /// naming the path; other errors are rethrown.
        /// </summary>
        public ListFolderEntry GetMetadata(string path, bool getSharedFolderMembers = true, bool getSharedFileMembers = true)
        {
            try
            {
                ListFolderEntry entry;

                // The path is normalized before the lookup.
                var test = SdkService.GetMetadata(this.MigrationContext, DropboxExtensions.NormalizePath(path));

                if (test.IsFile)
                {
                    entry = BuildFile(test.AsFile);
                }
                else
                {
                    entry = CreateFolderEntry(test.AsFolder);
                }

                // Folder members are expanded only when the folder has sharing info; without it,
                // the entry comes back without members.
                if ((entry.SharingInfo != null && DropboxHelper.FOLDER_METADATA.Equals(entry.Tag)) && getSharedFolderMembers)
                {
                    // Sensible to use shared folder namespace id - (fall back to root shared folder - looking for the root namespace id - most entities won't have)
                    // Assume team folder is namespace id for the parent folder to use to access the team member by
                    string teamFolderNamespaceId = string.Empty;
                    // As in the scan, the folder's own shared id is preferred over its parent's,
                    // and the id stays empty when neither is set.
                    if (entry.SharingInfo.SharedFolderId != null)
                    {
                        teamFolderNamespaceId = entry.SharingInfo.SharedFolderId;
                    }
                    else if (entry.SharingInfo.ParentSharedFolderId != null)
                    {
                        teamFolderNamespaceId = entry.SharingInfo.ParentSharedFolderId;
                    }

                    ExpandSharedFolderUsers(teamFolderNamespaceId, entry);
                }
                else if (DropboxHelper.FILE_METADATA.Equals(entry.Tag) && entry.HasExplicitSharedMembers && getSharedFileMembers)
                {
                    ExpandSharedFileUsers(entry);
                }

                return entry;
            }
            catch (ApiException<GetMetadataError> ex)
            {
                // Only path lookup errors are translated; other GetMetadata errors are rethrown
                // unchanged.
                if (ex.ErrorResponse.IsPath)
                {
                    var lookupError = ex.ErrorResponse.AsPath.Value;
                    throw new DropboxExporterException($"Error occurred attempting to load meta data ({path}:{lookupError})");
                }

                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "GetMetadata() throw: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the path root value set by SetUp: the namespace id in team-folder mode, the
        /// member folder id in member mode, or null before SetUp.
        /// </summary>
        public string GetTeamFolderNamespaceId()
        {
            if (this.MigrationContext?.PathRoot == null)
                return null;

            if (this.MigrationContext.PathRoot.IsNamespaceId)
                return this.MigrationContext.PathRoot.AsNamespaceId.Value;

            if (this.MigrationContext.PathRoot.IsRoot)
                return this.MigrationContext.PathRoot.AsRoot.Value;

            return null;
        }

        /// <summary>
        /// Return a list of members in the group
        /// </summary>
        public GroupsMembersListResult GetGroupMembers(string groupId, string cursor = "")
        {
            // Passes straight through to the SDK, outside the MigrationContext; an empty cursor is
            // the default.
            return SdkService.ListGroupMembers(groupId, cursor);
        }

        /// <summary>
        /// Use to request users, groups and invitees assigned to a specific file or folder
        /// </summary>
        public SharedFolderMembers GetSharedFolderMembersRaw(string sharedFolderId, string cursor = "")
        {
            // Passes straight through to the SDK under the current MigrationContext; an empty
            // cursor is the default.
            return SdkService.ListFolderMembers(this.MigrationContext, sharedFolderId, cursor);
        }
    }
}
