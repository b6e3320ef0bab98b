/*
 * Plans SharePoint asynchronous read (export) jobs for a folder tree, starts them, and then
 * consumes their status messages to download the manifests they produce and hand them to a
 * manifest reader. CreateExportContainers must run first so the manifest container and its
 * read/write SAS URI exist. ProcessSharePointFolderObjects walks the folders and records paths in
 * JobPaths, choosing a job type from each folder's total file count. CreateJobs submits those
 * entries and records each job id in JobIdIsCompleteStatus. ProcessMessages marks jobs as ended
 * and reads the common and split (satellite) manifests as their uploads finish, decrypting them
 * with the instance key when the blob carries an IV.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using NLog;

#endregion

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    #region

    using Core;
    using SharePointMigrationException = global::MelveVia.Migrate.Migration.Microsoft.Exceptions.SharePointMigrationException;

    #endregion

    public partial class MigrationApiExportService : IMigrationApiExportService
    {
        #region static members

        /// <summary>
        /// Single named logger shared by every instance of the service.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("MigrationApiExportService");

        #endregion  static members

        #region private members

        private readonly IManifestReader _manifestReader;
        private readonly IAzureServiceWrapper _azureServiceWrapper;
        /// <summary>
        /// Set only through ProcessSharePointFolderObjects; job creation and manifest reading read
        /// SiteUrl, ListId and other values from it, so it must be set before either runs.
        /// </summary>
        private IMigrationExportConfiguration _migrationExportConfiguration;
        /// <summary>
        /// Null until CreateExportContainers runs; every manifest download resolves its blob
        /// through this container.
        /// </summary>
        private ICloudContainerWrapper _manifestContainer;
        /// <summary>
        /// Default read options used whenever a caller passes none; the job-creation methods write
        /// IncludeDirectDescendantsOnly and StartChangeToken into it, so those values carry over
        /// into later calls that also use the defaults.
        /// </summary>
        private AsyncReadOptionsCsom _asyncReadOptions;
        private readonly IOneDriveCsom _oneDriveCsom;
        private readonly IUserStatistics _userStatistics;
        private readonly Core.Configuration _configuration;
        private readonly string _importName;
        /// <summary>
        /// Holds a generated key, a caller-supplied key, or null/empty when encryption is off and
        /// none is given; manifests are decrypted only when this is non-empty.
        /// </summary>
        private readonly string _aes256CbcKey;
        private readonly string _manifestContainerName;
        /// <summary>
        /// Read/write SAS URI of the manifest container, passed to every job so the server can
        /// write its manifests there.
        /// </summary>
        private string _manifestContainerSasUri;
        private readonly IRetryExecuter _retryExecuter;
        /// <summary>
        /// Satellite manifest blob paths held back in poll-once mode until the common manifest has
        /// been read; being a set, a name reported twice is stored once.
        /// </summary>
        private readonly HashSet<string> _satelliteManifestFilesList = new HashSet<string>();
        /// <summary>
        /// Filled from the common manifest and passed into every satellite manifest read, so
        /// satellites read before it is set get a null map.
        /// </summary>
        private DeploymentUserGroupMap _usersGroupsMap;

        #endregion private members

        #region public

        /// <summary>
        /// Maps absolute folder URL to its planned job; keys compare case-insensitively, so two
        /// URLs differing only in case count as one and the second TryAdd fails.
        /// </summary>
        public readonly ConcurrentDictionary<string, ExportJob> JobPaths = new ConcurrentDictionary<string, ExportJob>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps job id to whether its JobEnd message has arrived; messages for ids not in this map
        /// are ignored by ProcessMessages.
        /// </summary>
        public readonly ConcurrentDictionary<Guid, bool> JobIdIsCompleteStatus = new ConcurrentDictionary<Guid, bool>();
        #endregion  public

        #region constructors

        /// <summary>
        /// Requires non-null reader, Azure wrapper, CSOM client, node id, retry executer and import
        /// name; derives the container name from the node id and fixes the default read options
        /// (security, extended metadata and permissions included, versions excluded).
        /// </summary>
        public MigrationApiExportService(
            IManifestReader manifestReader,
            IAzureServiceWrapper azureServiceWrapper,
            IOneDriveCsom oneDriveCsom,
            Core.Configuration configuration,
            string userConfigurationNodeId,
            IRetryExecuter retryExecuter,
            string importName,
            bool encrypt = true,
            IUserStatistics userStatistics = null,
            string aes256CbcKey = null)
        {
            ThrowIf.Argument.IsNull(manifestReader, nameof(manifestReader));
            ThrowIf.Argument.IsNull(azureServiceWrapper, nameof(azureServiceWrapper));
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
            ThrowIf.Argument.IsNull(userConfigurationNodeId, nameof(userConfigurationNodeId));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));
            ThrowIf.Argument.IsNull(importName, nameof(importName));

            _manifestReader = manifestReader;
            _azureServiceWrapper = azureServiceWrapper;
            _oneDriveCsom = oneDriveCsom;
            _userStatistics = userStatistics;
            _configuration = configuration;
            _retryExecuter = retryExecuter;
            _importName = importName;
            // A new key is created only when encryption is requested and none is supplied; a
            // supplied key is kept even with encrypt false, so manifests are still decrypted with
            // it.
            if (encrypt && string.IsNullOrEmpty(aes256CbcKey))
            {
                _aes256CbcKey = AzureMessageFileHelper.CreateEncryptionKey();
            }
            else
            {
                _aes256CbcKey = aes256CbcKey;
            }

            // The container name depends only on the node id, so services built with the same id
            // share one manifest container.
            _manifestContainerName = MigrationApiExportContainer.GetManifestContainerName(userConfigurationNodeId);
            _asyncReadOptions = new AsyncReadOptionsCsom
            {
                IncludeDirectDescendantsOnly = false,
                IncludeSecurity = true,
                IncludeExtendedMetadata = true,
                IncludeVersions = false,
                IncludePermission = true
            };
        }
        #endregion constructors


        #region private methods

        /// <summary>
        /// Keeps only scheme, host and port of SiteUrl, dropping path and query, so appending a
        /// server-relative URL yields an absolute URL.
        /// </summary>
        private string GetSiteStr()
        {
            var siteUri = new Uri(_migrationExportConfiguration.SiteUrl);
            return siteUri.GetLeftPart(UriPartial.Authority);
        }
        /// <summary>
        /// Read-only view of the map that ReadCommonManifest stores through SetUsersGroupsMap.
        /// </summary>
        public DeploymentUserGroupMap UsersGroupsMap => _usersGroupsMap;

        private void SetUsersGroupsMap(DeploymentUserGroupMap value)
        {
            _usersGroupsMap = value;
        }

        /// <summary>
        /// Must be called before any job is created, because jobs receive _manifestContainerSasUri
        /// and downloads use _manifestContainer.
        /// </summary>
        public void CreateExportContainers()
        {
            _manifestContainer = CreateIfNotExist(_manifestContainerName);
            _manifestContainerSasUri = SetContainerPolicy(_manifestContainer, BlobSasPermissions.Read
                                                                              | BlobSasPermissions.Write);
        }

        /// <summary>
        /// A null configuration keeps the one from an earlier call, so the first call has to supply
        /// one because the walk reads SiteUrl from it.
        /// </summary>
        public void ProcessSharePointFolderObjects(string relativeFolderPath,
            IMigrationExportConfiguration migrationExportConfiguration = null)
        {
            if (migrationExportConfiguration != null)
            {
                _migrationExportConfiguration = migrationExportConfiguration;
            }

            RecurseFoldersForItemPaths(relativeFolderPath);
        }

        /// <summary>
        /// Walks the tree depth-first with an explicit stack; for each folder it asks the server
        /// for the total file count and canonical URL and picks one of three cases. With
        /// MaxItemsMultiUrl 1000 and MaxItemsPerBatch 5000: 300 files gives Multiple, 1000 gives
        /// AllDescendants (not below 1000, at most 5000), and 8000 starts a direct-descendants job
        /// now and pushes every child folder to be classified in turn.
        /// </summary>
        private void RecurseFoldersForItemPaths(string relativeFolderPath)
        {
            var pathStack = new Stack<string>();
            pathStack.Push(relativeFolderPath);
            while (pathStack.Count > 0)
            {
                var path = pathStack.Pop();
                // Query the server for the exact and correct value of ServerRelativeUrl.
                var migrationFolderTotalCount = _oneDriveCsom.GetSmTotalFileCounts(
                    _migrationExportConfiguration.SiteUrl,
                    path);
                // The server's own relative URL is used instead of the popped path, so JobPaths
                // keys match what the server reports.
                var relUrl = migrationFolderTotalCount.FolderServerRelativeUrl;
                var itemCounts = migrationFolderTotalCount.TotalFileCount;
                var absoluteUrl = GetSiteStr() + relUrl;
                ExportJob exportJob;
                // The comparison is strict, so a count equal to MaxItemsMultiUrl falls through to
                // the AllDescendants test.
                if (itemCounts < _migrationExportConfiguration.MaxItemsMultiUrl)
                {
                    // If the total is less than the maximum, then create an export job with multiple folder URLs.
                    exportJob = new ExportJob(ExportItemsJobType.Multiple, itemCounts);
                }
                else if (itemCounts <= _migrationExportConfiguration.MaxItemsPerBatch)
                {
                    // If the total is less than the maximum, then create a single folder URL with IncludeDirectDescendantsOnly false.
                    exportJob = new ExportJob(ExportItemsJobType.AllDescendants, itemCounts);
                }
                else
                {
                    //split folder into direct and children folder urls.
                    var jobId = CreateJobPathFromServerRelativeUrl(absoluteUrl, true);
                    // This job is submitted right away and never enters JobPaths, so CreateJobs
                    // does not submit it again; its id is still tracked for completion.
                    JobIdIsCompleteStatus.TryAdd(jobId, false);
                    Logger.Trace("Job Creation ExportItemsJobType:{Status},Path:{Path}, ItemCount:{ItemCount}",
                                 ExportItemsJobType.DirectDescendantsOnly, relUrl, itemCounts);
                    AddToItemsCount(false, _userStatistics);
                    // The folder item is looked up by its relative URL so its UniqueId can be used
                    // to list children; a missing folder throws and stops the whole walk.
                    var folderList =
                        ListItemCsomHelper.GetByPath(_configuration, _importName, relUrl);
                    if (folderList == null)
                    {
                        throw new SharePointExporterException(relUrl + " path not found.");
                    }

                    // Each child's relative URL is pushed onto the stack; any child without one
                    // throws instead of being skipped.
                    var children = ListItemCsomHelper.GetInternalSharePointItemByParentId(
                        _configuration, _importName, folderList.UniqueId, true).ToList();
                    foreach (var child in children)
                    {
                        if (string.IsNullOrEmpty(child?.ServerRelativeUrl))
                        {
                            throw new SharePointExporterException("ServerRelativeUrl not found. Path: " + relUrl);
                        }

                        pathStack.Push(child.ServerRelativeUrl);
                    }

                    // Skips the JobPaths insert below, since the folder's own job was already
                    // created above.
                    continue;
                }

                // TryAdd fails when the same absolute URL, in any letter case, was recorded
                // earlier; the walk then logs a warning and goes on.
                if (!JobPaths.TryAdd(absoluteUrl, exportJob))
                {
                    Logger.Warn("Unable to add A JobExportType:{ExportItemsJobType},Path:{Path}, ItemCount:{ItemCount}",
                                exportJob.ExportItemsJobType, relUrl, itemCounts);
                }
                else
                {
                    Logger.Trace("Add to job ExportItemsJobType:{Status},Path:{Path}, ItemCount:{ItemCount}",
                                 exportJob.ExportItemsJobType, relUrl, itemCounts);
                }
            }
        }

        /// <summary>
        /// Passing null makes every job use the shared default read options.
        /// </summary>
        public void CreateJobs(AsyncReadOptionsCsom asyncReadOptions = null)
        {
            CreateJobsForPaths(asyncReadOptions);
        }

        /// <summary>
        /// Submits jobs in three passes: batched Multiple entries first, then DirectDescendantsOnly
        /// entries, then AllDescendants entries, each job id being added to JobIdIsCompleteStatus
        /// as not ended.
        /// </summary>
        private void CreateJobsForPaths(AsyncReadOptionsCsom asyncReadOptions)
        {
            // ToList takes a snapshot of the concurrent dictionary so batching works on a fixed
            // set of entries.
            var snapshotCollectionBatch =
                JobPaths.Where(on => on.Value.ExportItemsJobType.Equals(ExportItemsJobType.Multiple))
                        .ToList();
            if (snapshotCollectionBatch.Any())
            {
                // Each batch holds at most MaxItemsMultiUrl files in total (unless a single entry
                // exceeds it) and becomes one multi-URL job over all its folder URLs.
                foreach (var jobPaths in CreateUrlBatches(snapshotCollectionBatch,
                                                          _migrationExportConfiguration.MaxItemsMultiUrl))
                {
                    Logger.Trace("Job Creation MultiplePaths Batch: {Batch} TotalItems: {Total}", jobPaths.Key,
                                 jobPaths.Value.Values.Sum(on => on.TotalItemCount));
                    var jobId = CreateJobMultipleUrlAsync(jobPaths.Value.Keys.ToArray(),
                                                          null, asyncReadOptions);
                    JobIdIsCompleteStatus.TryAdd(jobId, false);
                    Logger.Trace("Multiple Job ID {JobId}  URLs: {Urls}", jobId,
                                 snapshotCollectionBatch.Select(on =>
                                                                    $"{on.Value.TotalItemCount},{on.Value.ExportItemsJobType}"));
                }
            }

            foreach (var jobPath in JobPaths.Where(on => on.Value.ExportItemsJobType.Equals(
                                                       ExportItemsJobType.DirectDescendantsOnly)))
            {
                // True asks the server to read only the folder's direct descendants.
                var jobId = CreateJobPathFromServerRelativeUrl(jobPath.Key, true,
                                                               null, asyncReadOptions);
                JobIdIsCompleteStatus.TryAdd(jobId, false);
                Logger.Trace("Single Job : {JobId}  URL#{@JobPath}", jobId, jobPath);
            }


            foreach (var jobPath in JobPaths.Where(on =>
                                                       on.Value.ExportItemsJobType.Equals(ExportItemsJobType.AllDescendants)))
            {
                // False asks the server to read the folder's entire subtree in one job.
                var jobId = CreateJobPathFromServerRelativeUrl(jobPath.Key, false,
                                                               null, asyncReadOptions);
                JobIdIsCompleteStatus.TryAdd(jobId, false);
                Logger.Trace("Single Job : {JobId}  URL#{@JobPath}", jobId, jobPath);
            }
        }

        /// <summary>
        /// Public entry to the batching logic so it can be called without an instance.
        /// </summary>
        public static Dictionary<Guid, Dictionary<string, ExportJob>> CreateUrlBatches(
            IEnumerable<KeyValuePair<string, ExportJob>> jobPathsTotals, int batchLimit)
        {
            return CreateUrlBatch(jobPathsTotals, batchLimit);
        }

        /// <summary>
        /// Greedy grouping: entries are sorted by descending count and added to the current batch
        /// while the running total stays within the limit; an entry that overflows starts a new
        /// batch. Earlier batches never receive later entries. Limit 1000 with counts 600, 500, 300
        /// gives batch A {600} and batch B {500, 300}. Empty input returns one empty batch.
        /// </summary>
        private static Dictionary<Guid, Dictionary<string, ExportJob>> CreateUrlBatch(
            IEnumerable<KeyValuePair<string, ExportJob>> jobPaths, int batchLimit)
        {
            var batchCollection = new Dictionary<Guid, Dictionary<string, ExportJob>>();
            var batchTotal = 0;
            var batchId = Guid.NewGuid();

            batchCollection.Add(batchId, new Dictionary<string, ExportJob>());
            foreach (var jobPath in jobPaths.OrderByDescending(on => on.Value.TotalItemCount))
            {
                batchTotal += jobPath.Value.TotalItemCount;
                if (batchTotal <= batchLimit)
                {
                    batchCollection[batchId].Add(jobPath.Key, jobPath.Value);
                    continue;
                }

                // The running total restarts at the overflowing entry's count, since that entry
                // alone now forms the new batch.
                batchTotal = jobPath.Value.TotalItemCount;
                batchId = Guid.NewGuid();

                batchCollection.Add(batchId,
                                    new Dictionary<string, ExportJob>
                                    {
                                        { jobPath.Key, jobPath.Value }
                                    });
            }

            return batchCollection;
        }

        /// <summary>
        /// Fills in the read options and asks the CSOM client to start a read job for one URL,
        /// writing to the manifest container with the instance key; returns the server's job id.
        /// </summary>
        private Guid CreateJobPathFromServerRelativeUrl(string serverRelativeUrl,
            bool includeDirectDescendantsOnly, string changeTokenString = null, AsyncReadOptionsCsom asyncReadOptions = null)
        {
            Logger.Trace("CreateJobPathFromServerRelativeUrl, ServerRelativeUrl:{@ServerRelativeUrl}",
                         serverRelativeUrl);
            if (asyncReadOptions == null)
            {
                asyncReadOptions = _asyncReadOptions;
            }

            asyncReadOptions.IncludeDirectDescendantsOnly = includeDirectDescendantsOnly;
            // A token is written only when non-empty, so a token set earlier on the shared default
            // options stays in effect.
            if (!string.IsNullOrEmpty(changeTokenString))
            {
                asyncReadOptions.StartChangeToken = changeTokenString;
            }

            return _oneDriveCsom.CreateSpReadJobStartChangeToken(_migrationExportConfiguration.SiteUrl,
                                                                 serverRelativeUrl, asyncReadOptions,
                                                                 _manifestContainerSasUri,
                                                                 _aes256CbcKey);
        }

        /// <summary>
        /// Same as the single-URL variant, but one job covers several URLs and always reads their
        /// full subtrees.
        /// </summary>
        private Guid CreateJobMultipleUrlAsync(string[] serverRelativeUrl,
            string changeTokenString = null, AsyncReadOptionsCsom asyncReadOptions = null)
        {
            Logger.Trace("Create multiple job async paths, url : {@ServerRelativeUrl}",
                         string.Join(", ", serverRelativeUrl));
            if (asyncReadOptions == null)
            {
                asyncReadOptions = _asyncReadOptions;
            }

            asyncReadOptions.IncludeDirectDescendantsOnly = false;
            if (!string.IsNullOrEmpty(changeTokenString))
            {
                asyncReadOptions.StartChangeToken = changeTokenString;
            }

            return _oneDriveCsom.CreateSpAsyncReadJobWithMultiUrl(_migrationExportConfiguration.SiteUrl,
                                                                  serverRelativeUrl, asyncReadOptions,
                                                                  _manifestContainerSasUri, _aes256CbcKey);
        }

        private static int GetSleepInterval(bool pollOnce, int statusPollCount)
        {
            // Poll-once mode waits 5 seconds; otherwise the wait grows by 10 seconds per poll,
            // capped at 60: poll 0 gives 10000, poll 2 gives 30000, poll 5 and above give 60000.
            return pollOnce ? 5000 : Math.Min(10000 + statusPollCount * 10000, 60000);
        }

        /// <summary>
        /// Handles messages in time order and returns true as soon as a JobEnd leaves every tracked
        /// job ended, so later messages in the list are not handled; woHadJobQueued and
        /// totalJobsComplete are passed by ref to report back to the caller.
        /// </summary>
        private bool ProcessMessages(bool pollOnce, IUserStatistics userStatistics,
            List<MigrationApiMessage> messageList,
            ref bool woHadJobQueued, ref int totalJobsComplete)
        {
            foreach (var message in messageList.OrderBy(aeb => aeb.Time))
            {
                Logger.Trace("Status Message#{Message}", message);
                // Messages from jobs this instance did not start are skipped.
                if (!JobIdIsCompleteStatus.ContainsKey(message.JobId))
                {
                    continue;
                }

                switch (message.Event)
                {
                    case MigrationStatus.JobDeleted:
                        continue;
                    // ReSharper disable once StructuralMatchPossible
                    case MigrationStatus.JobQueued:
                        woHadJobQueued = true;
                        userStatistics?.UpdateStatus($"JOBID {message.JobId} QUEUED",
                                                     MigrationState.Active);
                        continue;
                    case MigrationStatus.JobStart:
                        userStatistics?.UpdateStatus($"JOBID {message.JobId} START",
                                                     MigrationState.Active);
                        continue;
                    case MigrationStatus.JobCancelled:
                        userStatistics?.UpdateStatus($"JOBID {message.JobId} CANCELLED",
                                                     MigrationState.Active);
                        continue;
                    case MigrationStatus.JobEnd:
                        Logger.Debug("JobID : {JobId} FilesCreated: {FilesCreated} TotalErrors: {TotalErrors}",
                                     message.JobId, message.FilesCreated, message.TotalErrors);
                        // Marks the job ended; the method returns only once every tracked job is
                        // ended.
                        JobIdIsCompleteStatus[message.JobId] = true;
                        if (!JobIdIsCompleteStatus.All(on => on.Value))
                        {
                            continue;
                        }

                        // The highest list item id is taken from the reader only after all jobs
                        // end, so it reflects every manifest read.
                        MaxListItemId = _manifestReader.GetMaxListItemId();
                        return true;
                    case MigrationStatus.JobFatalError:
                        // A fatal error aborts processing with an exception instead of being
                        // logged.
                        throw new SharePointMigrationException(
                            $"JOBID: {message.JobId} FATAL: {message.Message}");
                    case MigrationStatus.JobError:
                        Logger.Error("JOBID: {JobId} ERROR: {Message}", message.JobId, message.Message);
                        continue;
                    // An upload event with no file name is an error; otherwise the lowercased file
                    // name selects between a satellite manifest and the common manifest.
                    case MigrationStatus.FinishManifestFileUpload:
                        if (string.IsNullOrEmpty(message.ManifestFileName))
                        {
                            throw new SharePointMigrationException("ManifestFileName not found");
                        }

                        var fileName = Path.GetFileName(message.ManifestFileName);
                        // ReSharper disable once PossibleNullReferenceException
                        if (Regex.IsMatch(fileName.ToLower(),
                                          @"^export-\d+\.extended"))
                        {
                            totalJobsComplete++;
                            userStatistics?.UpdateStatus(
                                $"TOTAL JOBS COMPLETE:{totalJobsComplete},MANIFEST: {message.ManifestFileName}",
                                MigrationState.Active);
                            // In poll-once mode satellites wait for the common manifest, since
                            // they need UsersGroupsMap; otherwise each is read immediately with
                            // the map as it stands.
                            if (pollOnce)
                            {
                                _satelliteManifestFilesList.Add(message.ManifestFileName);
                            }
                            else
                            {
                                ReadCommonManifestForSplitManifests(message.ManifestFileName);
                            }

                            continue;
                        }

                        // Names matching neither pattern are ignored.
                        if (!Regex.IsMatch(fileName.ToLower(),
                                           @"^export.extended"))
                        {
                            continue;
                        }

                        userStatistics?.UpdateStatus("ExportMigrationPackage:" + message.ManifestFileName,
                                                     MigrationState.Active);
                        // The common manifest is read first so the queued satellites get the users
                        // and groups map, and the queue is cleared afterwards.
                        ReadCommonManifest(message.ManifestFileName);
                        foreach (var sFile in _satelliteManifestFilesList)
                        {
                            ReadCommonManifestForSplitManifests(sFile);
                        }

                        _satelliteManifestFilesList.Clear();
                        continue;
                    // Only JobImportant leaves the switch and reaches the warning log below; every
                    // other case continues to the next message.
                    case MigrationStatus.JobImportant:
                        break;
                    default:
                        continue;
                }

                Logger.Warn("JOBID: {JobId} IMPORTANT: {Message}", message.JobId, message.Message);
            }

            return false;
        }

        #endregion private methods
        /// <summary>
        /// Set by ProcessMessages once all tracked jobs have ended.
        /// </summary>
        public int MaxListItemId { get; set; }

        /// <summary>
        /// Downloads the common manifest to a temp file, decrypts it when possible, and saves its
        /// users and groups map; the finally block removes whichever temp file is current.
        /// </summary>
        private void ReadCommonManifest(string manifestBlobPath)
        {
            ThrowIf.Argument.IsEmpty(manifestBlobPath, nameof(manifestBlobPath));
            var tempFilePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName) +
                               ".xml";
            try
            {
                ICloudBlobItem manifestBlob = null;
                // Resolving the blob and fetching its attributes runs under the retry executer, so
                // metadata (the IV) is available before download.
                _retryExecuter.Execute(() =>
                                       {
                                           manifestBlob = _manifestContainer.GetBlockBlobReference(manifestBlobPath);
                                           manifestBlob.FetchAttributes();
                                       }, "FetchAttributes " + manifestBlobPath, false, false);

                if (manifestBlob == null)
                {
                    throw new SharePointMigrationException("Unable to download deployment: " + manifestBlobPath);
                }

                using (var fileStream = File.Create(tempFilePath))
                {
                    manifestBlob.DownloadToStream(fileStream);
                }

                // Decryption happens only with a non-empty key and an IV in the blob metadata;
                // otherwise the downloaded file is read as is.
                if (!string.IsNullOrEmpty(_aes256CbcKey) &&
                    manifestBlob.Metadata.TryGetValue(AzureMessageFileHelper.INITIALIZATION_VECTOR, out var fileIvAsBase64))
                {
                    var fullUnencFilename = AzureMessageFileHelper.DecryptFile(_configuration, tempFilePath,
                                                                               _aes256CbcKey, fileIvAsBase64,
                                                                               "Common Manifest");
                    SafeFileUtils.RemoveFileSafe(tempFilePath);
                    // Pointing tempFilePath at the decrypted copy makes the finally block delete
                    // that copy; the encrypted download was already removed.
                    tempFilePath = fullUnencFilename;
                }

                SetUsersGroupsMap(_manifestReader.SaveDeploymentUserGroupMap(tempFilePath));
            }
            finally
            {
                SafeFileUtils.RemoveFileSafe(tempFilePath);
            }
        }

        /// <summary>
        /// Downloads and decrypts a satellite manifest the same way as the common one, extracts its
        /// role definitions and role assignments, and passes them with the configuration and
        /// current UsersGroupsMap to the manifest reader's SaveManifest.
        /// </summary>
        private void ReadCommonManifestForSplitManifests(string manifestsBlobPath)
        {
            var mPath = manifestsBlobPath;
            ThrowIf.Argument.IsEmpty(mPath, nameof(mPath));

            ICloudBlobItem manifestsBlob = null;
            _retryExecuter.Execute(() =>
                                   {
                                       manifestsBlob = _manifestContainer.GetBlockBlobReference(mPath);
                                       manifestsBlob.FetchAttributes();
                                   }, "FetchAttributes " + mPath, false, false);

            if (manifestsBlob == null)
            {
                throw new SharePointMigrationException("Unable to download deployment: " + mPath);
            }

            var tempFilePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName) +
                               "_satelite.xml";
            using (var fileStream = File.Create(tempFilePath))
            {
                manifestsBlob.DownloadToStream(fileStream);
                fileStream.Position = 0;
            }

            if (!string.IsNullOrEmpty(_aes256CbcKey) &&
                manifestsBlob.Metadata.TryGetValue(AzureMessageFileHelper.INITIALIZATION_VECTOR, out var fileIvAsBase64))
            {
                var fullUnencFilename = AzureMessageFileHelper.DecryptFile(_configuration, tempFilePath,
                                                                           _aes256CbcKey, fileIvAsBase64,
                                                                           "Satellite Manifest");
                SafeFileUtils.RemoveFileSafe(tempFilePath);
                tempFilePath = fullUnencFilename;
            }

            // Extract list of roles.
            List<DeploymentRoles> deploymentRolesList;
            // Each pass opens its own reader because an XmlReader is forward-only; CheckCharacters
            // false lets it accept characters outside the XML character range.
            using (var manifestReader = XmlReader.Create(tempFilePath, new XmlReaderSettings
                   {
                       CheckCharacters = false
                   }))
            {
                deploymentRolesList = manifestReader
                                      .ReadXml<DeploymentRoles>("DeploymentRoles", "http://schemas.microsoft.com/sharepoint/2009/05/migration")
                                      .ToList();
            }

            // Second pass over the same file, this time for role assignments in the same
            // namespace.
            List<DeploymentRoleAssignments> deploymentRoleAssignmentsList;
            using (var manifestReader = XmlReader.Create(tempFilePath, new XmlReaderSettings
                   {
                       CheckCharacters = false
                   }))
            {
                deploymentRoleAssignmentsList = manifestReader
                                                .ReadXml<DeploymentRoleAssignments>("DeploymentRoleAssignments", "http://schemas.microsoft.com/sharepoint/2009/05/migration")
                                                .ToList();
            }

            // Copies the export settings and the parsed roles into the reader options;
            // UsersGroupsMap is null if no common manifest has been read yet.
            var migrationExportConfig = new ManifestReaderExportOptions
            {
                ManifestPath = tempFilePath,
                SiteUrl = _migrationExportConfiguration.SiteUrl,
                ListId = _migrationExportConfiguration.ListId,
                IsEnvironmentScan = _migrationExportConfiguration.IsEnvironmentScan,
                ProcessItem = _migrationExportConfiguration.ProcessItem,
                SharePointUserContext = _migrationExportConfiguration.SharePointUserContext,
                IsGoogleSharedDrive = _migrationExportConfiguration.IsGoogleSharedDrive,
                UsersGroupsMap = UsersGroupsMap,
                DeploymentRoleAssignments = deploymentRoleAssignmentsList,
                DeploymentRoles = deploymentRolesList,
            };
            _manifestReader.SaveManifest(migrationExportConfig);
        }

        /// <summary>
        /// Builds a SAS valid from one day back to seven days ahead; the backdated start means a
        /// server whose clock lags still accepts it.
        /// </summary>
        private string SetContainerPolicy(ICloudContainerWrapper container, BlobSasPermissions permissions)
        {
            var builder = new BlobSasBuilder(
                permissions,
                DateTimeOffset.UtcNow.AddDays(7))
            {
                StartsOn = DateTime.UtcNow.AddDays(-1)
            };
            var sasUri = container.GenerateSasUri(builder);
            return sasUri.OriginalString;
        }

        /// <summary>
        /// Returns whether the job id is tracked in JobIdIsCompleteStatus, regardless of its ended
        /// flag.
        /// </summary>
        private bool IsJobComplete(MigrationApiMessage message)
        {
            return JobIdIsCompleteStatus.ContainsKey(message.JobId);
        }
    }
}
