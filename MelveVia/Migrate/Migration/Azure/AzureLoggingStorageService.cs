using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.AzureUtils;
using NLog;
using System;
using System.Linq;

namespace MelveVia.Migrate.Migration.Azure
{
    /// <summary>
    /// Provides the import-side blob container used for logs and issues access links for it, limited
    /// to that container.
    /// </summary>
    public class AzureLoggingStorageService : ILoggingStorageService
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(AzureLoggingStorageService));
        private const string SupportPolicyId = "support";

        private readonly string _accountKey;
        private readonly string _accountName;
        private readonly BlobContainerClient _container;
        private readonly BlobServiceClient _blobServiceClient;
        private readonly string _containerName;
        private readonly AzureEnvironment _azureEnvironment;
        private readonly IRetryExecuter _retryExecuter;

        public AzureLoggingStorageService(Configuration configuration, IRetryExecuter retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

            // Name, container and key are all required; an empty value throws before any client is
            // built.
            _accountName = configuration.AzureStorageAccountNameImport;
            if (string.IsNullOrEmpty(_accountName))
            {
                throw new CentralisedLoggingException("Azure Storage Account Name cannot be empty");
            }

            _containerName = configuration.AzureStorageContainerNameImport;
            if (string.IsNullOrEmpty(_containerName))
            {
                throw new CentralisedLoggingException("Azure Storage Container Name cannot be empty");
            }

            _accountKey = configuration.AzureStorageAccountKeyImport;
            if (string.IsNullOrEmpty(_accountKey))
            {
                throw new CentralisedLoggingException("Aure Storage Account Key cannot not be empty");
            }

            _azureEnvironment = configuration.AzureStorageEnvironmentImport;

            // The client retries up to three times with exponential backoff, starting at two
            // seconds and capped at ten seconds.
            var options = new BlobClientOptions()
            {
                Retry =
                {
                    MaxRetries = 3,
                    Delay = TimeSpan.FromSeconds(2),
                    MaxDelay = TimeSpan.FromSeconds(10),
                    Mode = RetryMode.Exponential
                }
            };
            _blobServiceClient = AzureClientHelper.GetBlobServiceClient(_azureEnvironment, _accountName, _accountKey, 3, options);
            // The container is created during construction, so building this service needs network
            // access and valid credentials.
            _container = CreateContainer();

            _retryExecuter = retryExecuter;
        }

        /// <summary>
        /// Uploads the stream as a blob of this container, overwriting a blob of the same name;
        /// each attempt sends the whole stream again. Returns false when every attempt fails.
        /// </summary>
        public bool UploadFile(string fileName, string contentType, System.IO.Stream stream)
        {
            ThrowIf.Argument.IsEmpty(fileName, nameof(fileName));
            ThrowIf.Argument.IsNull(stream, nameof(stream));
            try
            {
                _retryExecuter.Execute(() =>
                {
                    if (stream.CanSeek)
                    {
                        stream.Position = 0;
                    }
                    _container.GetBlobClient(fileName).Upload(stream, new BlobUploadOptions
                    {
                        HttpHeaders = new BlobHttpHeaders { ContentType = contentType }
                    });
                }, nameof(UploadFile));
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Upload of '{0}' to container '{1}' failed.", fileName, _containerName);
                return false;
            }
        }

        /// <summary>
        /// Returns a link for this container, valid for 31 days from now, with read and list rights
        /// on its blobs. The rights and expiry are a stored access policy of the container, which
        /// RemoveSupportPolicy deletes to revoke the link.
        /// </summary>
        public string AddPolicy()
        {
            Log.Trace("Add Policy  to blob {0}", _containerName);
            var credential = new StorageSharedKeyCredential(_accountName, _accountKey);

            // The container's other policies and its public access level are kept.
            var accessPolicy = _container.GetAccessPolicy().Value;
            var identifiers = accessPolicy.SignedIdentifiers.Where(i => i.Id != SupportPolicyId).ToList();
            identifiers.Add(new BlobSignedIdentifier
            {
                Id = SupportPolicyId,
                AccessPolicy = new BlobAccessPolicy { PolicyExpiresOn = DateTimeOffset.UtcNow.AddDays(31), Permissions = "rl" }
            });
            _container.SetAccessPolicy(accessPolicy.BlobPublicAccess, identifiers);

            var sasBuilder = new BlobSasBuilder
            {
                BlobContainerName = _containerName,
                Resource = "c",
                Identifier = SupportPolicyId
            };

            var sasQueryParameters = sasBuilder.ToSasQueryParameters(credential);
            var sasUri = new Uri($"{AzureClientHelper.BuildBlobEndpoint(_azureEnvironment, _accountName)}/{_containerName}?{sasQueryParameters}");

            Log.Trace("Policy added for Blob {0}", _containerName);
            return sasUri.ToString();
        }

        /// <summary>
        /// Deletes the container's stored access policy that AddPolicy's link is signed with, which
        /// revokes the link.
        /// </summary>
        public void RemoveSupportPolicy()
        {
            var accessPolicy = _container.GetAccessPolicy().Value;
            _container.SetAccessPolicy(accessPolicy.BlobPublicAccess, accessPolicy.SignedIdentifiers.Where(i => i.Id != SupportPolicyId));
        }

        public BlobContainerClient CreateContainer()
        {
            var container = _blobServiceClient.GetBlobContainerClient(_containerName);

            container.CreateIfNotExists();
            return container;
        }

    }
}
