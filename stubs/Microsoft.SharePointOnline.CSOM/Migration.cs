// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: the Migration API calls of a site collection. Its containers are made on the blob server that
// `$SHAREPOINT_MIGRATION_STORAGE` names (an Azure Storage connection string, by default the local development
// storage) and handed out as SAS URIs; the queue is a folder under the site's `.spmigration` folder. An import job
// reads its package as SharePoint does (Manifest.xml and UserGroup.xml from the metadata container, the files from
// the data container, each decrypted with the job's AES-256 key and the IV in its metadata) and applies it to the
// site's lists and files when it is created; its log (JobQueued, JobStart, a JobError per object that failed,
// JobEnd) is what the job's progress reports.
using System.Globalization;
using System.Security.Cryptography;
using System.Xml.Linq;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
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
                var service = new BlobServiceClient(Environment.GetEnvironmentVariable("SHAREPOINT_MIGRATION_STORAGE") is { Length: > 0 } storage ? storage : "UseDevelopmentStorage=true");
                var name = "spmigration-" + Guid.NewGuid().ToString("N");
                string Provision(string kind)
                {
                    var container = service.GetBlobContainerClient(name + "-" + kind);
                    container.CreateIfNotExists();
                    return container.GenerateSasUri(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddDays(7)).AbsoluteUri;
                }

                result.Value = new ProvisionedMigrationContainersInfo
                {
                    DataContainerUri = Provision("data"),
                    MetadataContainerUri = Provision("metadata"),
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

                var id = NewJob("Import", new[] { azureContainerSourceUri }, azureContainerManifestUri, azureQueueReportUri, options, gWebId.ToString());
                var logs = SpMigrationImport.Run(id, Location, azureContainerSourceUri, azureContainerManifestUri, options?.AES256CBCKey);
                Location.MutateSite(site =>
                {
                    site.Jobs.First(j => j.Id == id).Logs.AddRange(logs);
                    return 0;
                });
                result.Value = id;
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

namespace Microsoft.SharePoint.Client
{
    /// <summary>An import job: the package of its containers applied to the site's lists and files.</summary>
    internal static class SpMigrationImport
    {
        internal static List<string> Run(Guid jobId, WebLocation site, string dataUri, string metadataUri, byte[] key)
        {
            var logs = new List<string> { Log("JobStart", jobId, null) };
            int objects = 0, errors = 0, files = 0;
            long bytes = 0;
            try
            {
                var data = new BlobContainerClient(new Uri(dataUri));
                var metadata = new BlobContainerClient(new Uri(metadataUri));
                var manifest = XDocument.Load(new MemoryStream(Read(metadata.GetBlobClient("Manifest.xml"), key, null)));
                var logins = metadata.GetBlobClient("UserGroup.xml").Exists().Value
                    ? XDocument.Load(new MemoryStream(Read(metadata.GetBlobClient("UserGroup.xml"), key, null))).Descendants()
                        .Where(e => e.Name.LocalName == "User" && e.Attribute("Login") != null).ToDictionary(e => (string)e.Attribute("Id"), e => (string)e.Attribute("Login"))
                    : new Dictionary<string, string>();
                foreach (var spObject in manifest.Root.Elements().Where(e => e.Name.LocalName == "SPObject"))
                {
                    objects++;
                    try
                    {
                        var url = "/" + (string)spObject.Attribute("Url");
                        var item = spObject.Elements().First();
                        switch ((string)spObject.Attribute("ObjectType"))
                        {
                            case "SPFolder":
                                Directory.CreateDirectory(site.Server.ToLocal(url));
                                break;
                            case "SPFile":
                                var content = Read(data.GetBlobClient((string)item.Attribute("FileValue")), key, (string)item.Attribute("InitializationVector"));
                                System.IO.File.WriteAllBytes(site.Server.ToLocal(url), content);
                                files++;
                                bytes += content.Length;
                                break;
                            case "SPListItem":
                                ApplyListItem(site, url, item, logins);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        errors++;
                        // The item's own id: a file's or folder's, which a list item names as its DocId.
                        var failed = spObject.Elements().FirstOrDefault();
                        var id = (string)failed?.Attribute("DocId") ?? (string)failed?.Attribute("Id") ?? (string)spObject.Attribute("Id");
                        logs.Add(Log("JobError", jobId, new { Id = id, Message = ex.Message, ErrorCode = "0x80070057" }));
                    }
                }
            }
            catch (Exception ex)
            {
                logs.Add(Log("JobFatalError", jobId, new { ex.Message }));
                return logs;
            }

            logs.Add(Log("JobEnd", jobId, new { ObjectsProcessed = objects.ToString(CultureInfo.InvariantCulture), FilesCreated = files, BytesProcessed = bytes, TotalErrors = errors }));
            return logs;
        }

        /// <summary>The list item of a file or folder the package wrote: its ids, times, people and fields.</summary>
        private static void ApplyListItem(WebLocation site, string url, XElement item, Dictionary<string, string> logins)
        {
            var found = SpPaths.Resolve(site.Server, url);
            var path = found.Item?.Item.Path ?? throw SpStore.ItemNotFound();
            int Principal(string id) => logins.TryGetValue(id ?? string.Empty, out var login) ? site.MutateSite(s => SpSites.EnsureUser(s, login).Id) : 0;
            var author = Principal((string)item.Attribute("Author"));
            var editor = Principal((string)item.Attribute("ModifiedBy"));
            found.List.Mutate(list =>
            {
                var record = list.Items.First(i => i.Path == path);
                record.UniqueId = Guid.Parse((string)item.Attribute("Id"));
                if (int.TryParse((string)item.Attribute("IntId"), out var intId) && !list.Items.Any(i => i != record && i.Id == intId))
                {
                    record.Id = intId;
                    list.NextItemId = Math.Max(list.NextItemId, intId + 1);
                }

                record.Created = (DateTime?)item.Attribute("TimeCreated") ?? record.Created;
                record.Modified = (DateTime?)item.Attribute("TimeLastModified") ?? record.Modified;
                record.AuthorId = author == 0 ? record.AuthorId : author;
                record.EditorId = editor == 0 ? record.EditorId : editor;
                foreach (var field in item.Descendants().Where(e => e.Name.LocalName == "Field" && e.Attribute("Value") != null))
                {
                    record.Values[(string)field.Attribute("Name")] = StoredValue.From((string)field.Attribute("Value"));
                }

                return 0;
            });
        }

        /// <summary>A blob's content, decrypted with the key and the IV given (else the one in its metadata) when there is a key.</summary>
        private static byte[] Read(BlobClient blob, byte[] key, string iv)
        {
            var download = blob.DownloadContent().Value;
            if (key == null || key.Length == 0)
            {
                return download.Content.ToArray();
            }

            using var aes = Aes.Create();
            aes.Key = key;
            aes.IV = Convert.FromBase64String(string.IsNullOrEmpty(iv) ? download.Details.Metadata["IV"] : iv);
            return aes.DecryptCbc(download.Content.ToArray(), aes.IV);
        }

        internal static string Log(string name, Guid jobId, object detail)
        {
            var log = Newtonsoft.Json.Linq.JObject.FromObject(new { Event = name, JobId = jobId, Time = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) });
            if (detail != null)
            {
                log.Merge(Newtonsoft.Json.Linq.JObject.FromObject(detail));
            }

            return log.ToString(Formatting.None);
        }
    }
}
