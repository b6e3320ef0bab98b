/*
 * Uploads log files to a Google Cloud Storage bucket named in the import configuration. It also
 * grants or revokes a fixed support group's list and read access to that bucket through the
 * bucket's IAM policy. Both policy operations run in the injected retry executer as
 * read-modify-write. EnsurePolicy fetches the current policy, AddBindingsData or
 * RemoveBindingsData edits its bindings in place, and the whole policy is written back. The async
 * storage calls are run synchronously through TaskHelper.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Cloud.Storage.V1;
using Google.Apis.Auth;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Storage.v1;
using Google.Apis.Storage.v1.Data;
using Google.Apis.Upload;
using NLog;
using NLog.Targets.Wrappers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using IO = System.IO;

namespace MelveVia.Migrate.Migration.Google
{
    public partial class GoogleLoggerStorageService : ILoggingStorageService
    {
        private readonly string _bucketName;
        private readonly StorageClient _storageClient;
        private readonly IRetryExecuter _retryExecuter;
        /// <summary>
        /// Roles the support group is bound to or removed from; together they give the list and
        /// download access named in the trace messages.
        /// </summary>
        private readonly List<string> _supportRoles = new List<string>(2) { "roles/storage.objectViewer", "roles/storage.legacyBucketReader" };
        private static readonly ILogger _logger = LogManager.GetLogger(nameof(GoogleLoggerStorageService));

        public GoogleLoggerStorageService(Configuration configuration, IRetryExecuter retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

            _retryExecuter = retryExecuter;
            var serviceFactory = new GoogleServiceFactory(configuration);

            var storageService = serviceFactory.GoogleCloudStorage(configuration.GoogleCloudStorageServiceAccountEmailImport, false);

            // All bucket calls go through the StorageService built for the import service-account
            // email.
            _storageClient = new StorageClientImpl(storageService);
            _bucketName = configuration.GoogleCloudStorageBucketNameImport;
            // Checked after the client is built, so a missing bucket name makes construction fail
            // with CentralisedLoggingException.
            if (String.IsNullOrEmpty(_bucketName)) throw new Common.CentralisedLoggingException("Bucket name is not set");
        }

        public bool UploadFile(string fileName, string contentType, IO.Stream stream)
        {
            ThrowIf.Argument.IsEmpty(fileName, nameof(fileName));
            ThrowIf.Argument.IsEmpty(contentType, nameof(contentType));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            // Delegates to the four-argument overload with the configured bucket.
            return UploadFile(_bucketName, fileName, contentType, stream);
        }

        /// <summary>
        /// Each retry reruns the whole executor, so a repeated attempt reads the current policy
        /// again before editing it; returns the bucket's console URL.
        /// </summary>
        public string AddPolicy() => _retryExecuter.Execute(AddPolicyExecutor, nameof(AddPolicy));

        private Policy EnsurePolicy()
        {
            var result = TaskHelper.ExecuteSyncTask(GetBucketIamPolicyAsync);
            if (result == null) throw new CentralisedLoggingException("Policy could not be resolved");
            // An empty list stands in for missing bindings so both editors can iterate and add
            // without null checks.
            if (result.Bindings == null) result.Bindings = new List<Policy.BindingsData>();
            return result;
        }

        public void RemoveSupportPolicy() => _retryExecuter.Execute(RemoveSupportPolicyExecutor, nameof(RemoveSupportPolicy));

        private void AddBindingsData(Policy policy)
        {
            foreach (var role in _supportRoles)
            {
                // Reuses the binding for the role or creates it. The member is added only if
                // absent, so calling AddPolicy twice still leaves one entry per role.
                var bindings = policy.Bindings.FirstOrDefault(b => b.Role == role);
                if (bindings == null)
                {
                    bindings = new Policy.BindingsData() { Role = role };
                    policy.Bindings.Add(bindings);
                }
                if(bindings.Members == null || !bindings.Members.Contains("group:log-access@support.example"))
                {
                    if(bindings.Members == null)
                    {
                        bindings.Members = new List<string>(1);
                    }
                    bindings.Members.Add("group:log-access@support.example");
                }
            }
        }

        private void RemoveBindingsData(Policy policy)
        {
            foreach(var b in policy.Bindings)
            {
                // Removes the support group only from the two support roles; other roles are
                // untouched, and bindings left with no members stay in the policy.
                if( b.Members != null &&  b.Members.Contains("group:log-access@support.example") && 
                  _supportRoles.Contains(b.Role)
                  )
                {
                    b.Members.Remove("group:log-access@support.example");
                }
            }
        }

        private string AddPolicyExecutor()
        {
            _logger.Trace("Create '{UserEmail}' with list and download permissions to bucket '{BucketName}'.", "log-access@support.example", _bucketName);
             
            var policy = EnsurePolicy();

            AddBindingsData(policy);

            // Writes the full edited policy back, so all bindings read in EnsurePolicy are kept
            // apart from the added member.
            TaskHelper.ExecuteSyncTask(() => _storageClient.SetBucketIamPolicyAsync(_bucketName, policy));

            _logger.Trace("Created '{UserEmail}' with list and download permissions to bucket '{BucketName}'.", "log-access@support.example", _bucketName);

            return $"https://console.cloud.google.com/storage/browser/{_bucketName}/";
        }

        private Task<Policy> GetBucketIamPolicyAsync() => _storageClient.GetBucketIamPolicyAsync(_bucketName);

        private void RemoveSupportPolicyExecutor()
        {
            _logger.Trace("Remove '{Group}' with list and download permissions to bucket '{BucketName}'.", "log-access@support.example", _bucketName);


            var policy = EnsurePolicy();

            RemoveBindingsData(policy);

            // Writes the policy back even when no binding contained the group.
            TaskHelper.ExecuteSyncTask(() => _storageClient.SetBucketIamPolicyAsync(_bucketName, policy));

            _logger.Trace("Removed '{Group}' with list and download permissions to bucket '{BucketName}'.", "log-access@support.example", _bucketName);
        }
    }
}
