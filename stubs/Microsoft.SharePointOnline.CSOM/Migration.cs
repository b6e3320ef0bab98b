// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: the Migration API calls of a site collection. SharePoint runs these jobs itself against Azure
// storage, an engine that is not rebuilt here: this is a plain stand-in that provisions its containers and queue as
// folders under the site's `.spmigration` folder (file URIs), records each job with its options in the site, and
// reports the log the job has (its "JobQueued" event); no package is read or written.
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Microsoft.SharePoint.Client
{
    public class AsyncReadOptions
    {
        public bool IncludeDirectDescendantsOnly { get; set; }

        public bool IncludeExtendedMetadata { get; set; }

        public bool IncludeSecurity { get; set; }

        public bool IncludeVersions { get; set; }

        public string StartChangeToken { get; set; }

        public bool IncludePermission { get; set; }
    }

    public class EncryptionOption
    {
        public byte[] AES256CBCKey { get; set; }
    }

    public class SPAsyncReadJobInfo
    {
        public Guid JobId { get; internal set; }
    }

    public class ProvisionedMigrationContainersInfo
    {
        public string DataContainerUri { get; internal set; }

        public string MetadataContainerUri { get; internal set; }

        public byte[] EncryptionKey { get; internal set; }
    }

    public class ProvisionedMigrationQueueInfo
    {
        public string JobQueueUri { get; internal set; }
    }

    public class MigrationJobProgress
    {
        public string[] Logs { get; internal set; }

        public string NextToken { get; internal set; }
    }

    public partial class Site
    {
        public ClientResult<SPAsyncReadJobInfo> CreateSPAsyncReadJob(string url, AsyncReadOptions readOptions, EncryptionOption encryptionOption, string azureContainerManifestUri, string azureQueueReportUri) =>
            CreateSPAsyncReadJobWithMultiUrl(new[] { url }, readOptions, encryptionOption, azureContainerManifestUri, azureQueueReportUri);

        public ClientResult<SPAsyncReadJobInfo> CreateSPAsyncReadJobWithMultiUrl(string[] urls, AsyncReadOptions readOptions, EncryptionOption encryptionOption, string azureContainerManifestUri, string azureQueueReportUri)
        {
            var result = new ClientResult<SPAsyncReadJobInfo>();
            Context.Enqueue(() =>
            {
                foreach (var url in urls ?? Array.Empty<string>())
                {
                    var server = Context.Server;
                    var relative = url;
                    if (!url.StartsWith("/", StringComparison.Ordinal))
                    {
                        server = SpServer.Parse(url, out relative);
                    }

                    var found = SpPaths.Resolve(server, relative);
                    if (found.Web == null || !server.SameServer(Location.Server) || found.Web.SiteUrl != Location.SiteUrl)
                    {
                        throw new ServerException("The URL " + url + " is not in the site " + Location.AbsoluteUrl + ".", "System.ArgumentException", -2147024809);
                    }
                }

                var job = NewJob("Export", urls, azureContainerManifestUri, azureQueueReportUri, encryptionOption, JsonConvert.SerializeObject(readOptions));
                result.Value = new SPAsyncReadJobInfo { JobId = job };
            });
            return result;
        }

        public ClientResult<ProvisionedMigrationContainersInfo> ProvisionMigrationContainers()
        {
            var result = new ClientResult<ProvisionedMigrationContainersInfo>();
            Context.Enqueue(() =>
            {
                var folder = Path.Combine(Location.SiteDir, ".spmigration", Guid.NewGuid().ToString("N"));
                var data = Directory.CreateDirectory(Path.Combine(folder, "data"));
                var metadata = Directory.CreateDirectory(Path.Combine(folder, "metadata"));
                result.Value = new ProvisionedMigrationContainersInfo
                {
                    DataContainerUri = new Uri(data.FullName).AbsoluteUri,
                    MetadataContainerUri = new Uri(metadata.FullName).AbsoluteUri,
                    EncryptionKey = RandomNumberGenerator.GetBytes(32),
                };
            });
            return result;
        }

        public ClientResult<ProvisionedMigrationQueueInfo> ProvisionMigrationQueue()
        {
            var result = new ClientResult<ProvisionedMigrationQueueInfo>();
            Context.Enqueue(() =>
            {
                var queue = Directory.CreateDirectory(Path.Combine(Location.SiteDir, ".spmigration", "queue-" + Guid.NewGuid().ToString("N")));
                result.Value = new ProvisionedMigrationQueueInfo { JobQueueUri = new Uri(queue.FullName).AbsoluteUri };
            });
            return result;
        }

        public ClientResult<Guid> CreateMigrationJob(Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri) =>
            CreateMigrationJobEncrypted(gWebId, azureContainerSourceUri, azureContainerManifestUri, azureQueueReportUri, null);

        public ClientResult<Guid> CreateMigrationJobEncrypted(Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri, EncryptionOption options)
        {
            var result = new ClientResult<Guid>();
            Context.Enqueue(() =>
            {
                if (!WebIds(Location).Contains(gWebId))
                {
                    throw new ServerException("The web " + gWebId + " is not in the site " + Location.AbsoluteUrl + ".", "System.ArgumentException", -2147024809);
                }

                result.Value = NewJob("Import", new[] { azureContainerSourceUri }, azureContainerManifestUri, azureQueueReportUri, options, gWebId.ToString());
            });
            return result;
        }

        /// <summary>The job's log from a token on; the next token is where this read ended.</summary>
        public ClientResult<MigrationJobProgress> GetMigrationJobProgress(Guid jobId, string nextToken)
        {
            var result = new ClientResult<MigrationJobProgress>();
            Context.Enqueue(() =>
            {
                var job = Location.Site().Jobs.FirstOrDefault(j => j.Id == jobId)
                          ?? throw new ServerException("The migration job " + jobId + " does not exist.", "System.ArgumentException", -2147024809);
                var start = int.TryParse(nextToken, NumberStyles.Integer, CultureInfo.InvariantCulture, out var from) ? Math.Clamp(from, 0, job.Logs.Count) : 0;
                result.Value = new MigrationJobProgress
                {
                    Logs = job.Logs.Skip(start).ToArray(),
                    NextToken = job.Logs.Count.ToString(CultureInfo.InvariantCulture),
                };
            });
            return result;
        }

        private Guid NewJob(string kind, IEnumerable<string> sources, string manifestUri, string queueUri, EncryptionOption encryption, string detail)
        {
            var id = Guid.NewGuid();
            var now = DateTime.UtcNow;
            Location.MutateSite(site =>
            {
                site.Jobs.Add(new JobRecord
                {
                    Id = id,
                    Kind = kind,
                    Created = now,
                    Sources = sources.ToList(),
                    ManifestContainerUri = manifestUri,
                    QueueUri = queueUri,
                    Encrypted = encryption?.AES256CBCKey is { Length: > 0 },
                    Logs = { JsonConvert.SerializeObject(new { Event = "JobQueued", JobId = id, Time = now.ToString("o", CultureInfo.InvariantCulture), Kind = kind, Detail = detail }) },
                });
                return 0;
            });
            return id;
        }

        private static HashSet<Guid> WebIds(WebLocation root)
        {
            var ids = new HashSet<Guid>();
            var pending = new Stack<WebLocation>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var web = pending.Pop();
                ids.Add(web.Web().Id);
                foreach (var dir in Directory.EnumerateDirectories(web.Dir))
                {
                    if (System.IO.File.Exists(Path.Combine(dir, SpStore.WebFile)) && !System.IO.File.Exists(Path.Combine(dir, SpStore.SiteFile)))
                    {
                        pending.Push(new WebLocation(web.Server, web.Combine(Path.GetFileName(dir)), web.SiteUrl));
                    }
                }
            }

            return ids;
        }
    }
}
