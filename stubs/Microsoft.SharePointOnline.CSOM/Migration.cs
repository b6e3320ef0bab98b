// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: the Migration API calls of a site collection. Its containers are made on the blob server that
// `$SHAREPOINT_MIGRATION_STORAGE` names (an Azure Storage connection string, by default the local development
// storage) and handed out as SAS URIs; the queue is a folder under the site's `.spmigration` folder. An import job
// reads its package as SharePoint does (Manifest.xml and UserGroup.xml from the metadata container, the files from
// the data container, each decrypted with the job's AES-256 key and the IV in its metadata) and applies it to the
// site's lists and files when it is created; its log (JobQueued, JobStart, a JobError per object that failed,
// JobEnd) is what the job's progress reports. An export (read) job writes the libraries under its URLs, with their
// permissions and the site's users and groups, as manifests into the manifest container it is given, and logs each
// upload (FinishManifestFileUpload) before JobEnd.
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
                var folders = new List<(WebLocation Web, ListLocation List, ItemSnapshot Item)>();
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

                    folders.Add(found);
                }

                // Of the read options, only IncludeDirectDescendantsOnly changes what is written;
                // the rest are only serialized into the JobQueued entry. Permissions and scopes
                // are exported whether IncludeSecurity is set or not, and no version history is
                // written when IncludeVersions is set. The report queue URI is only recorded on
                // the job: no message is ever sent to it, unlike SharePoint, which posts the job's
                // events to that Azure queue.
                var job = NewJob("Export", urls, azureContainerManifestUri, azureQueueReportUri, encryptionOption, JsonConvert.SerializeObject(readOptions));
                // The export runs to its end inside this call, and its whole log is stored before
                // the job id is returned. The first progress read therefore already sees JobEnd,
                // whereas SharePoint queues the job and runs it later on the server.
                var logs = SpMigrationExport.Run(job, Location, folders, readOptions?.IncludeDirectDescendantsOnly == true, azureContainerManifestUri, encryptionOption?.AES256CBCKey);
                Location.MutateSite(site =>
                {
                    site.Jobs.First(j => j.Id == job).Logs.AddRange(logs);
                    return 0;
                });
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
                // JobQueueUri here is the file URI of a local folder that nothing writes to.
                // SharePoint returns the SAS URI of an Azure Storage queue instead.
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
                // The package is applied synchronously in this call, unlike SharePoint, where the
                // job waits in a queue. A caller that polls with a null token gets JobQueued
                // through JobEnd on its first read. The report queue URI is only stored on the job
                // and never receives messages.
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
                        // Objects of any other type, such as SPDocumentLibrary or SPWeb, fall
                        // through with no effect and no error but are still counted in
                        // ObjectsProcessed. SharePoint imports those objects rather than skipping
                        // them.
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
                        // Every per-object failure carries the same ErrorCode whatever the
                        // exception. SharePoint reports a code that matches the cause.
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

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// An export (read) job: the libraries under its URLs written as a package into its manifest container, as the
    /// job's export reader reads it: the main manifest, the site's users and groups (Export.extended.xml), and a
    /// satellite manifest (Export-1.extended.xml) with the libraries, their folders, files and list items (each item
    /// with the scope of its permissions), the site's roles and each scope's role assignments; each encrypted with
    /// the job's key and the IV in the blob's metadata, its upload logged as FinishManifestFileUpload.
    /// </summary>
    internal static class SpMigrationExport
    {
        private static readonly XNamespace M = "http://schemas.microsoft.com/sharepoint/2009/05/migration";
        private static readonly XNamespace U = "urn:deployment-usergroupmap-schema";

        internal static List<string> Run(Guid jobId, WebLocation site, List<(WebLocation Web, ListLocation List, ItemSnapshot Item)> folders, bool directOnly, string manifestUri, byte[] key)
        {
            var logs = new List<string> { SpMigrationImport.Log("JobStart", jobId, null) };
            var objects = 0;
            try
            {
                var container = new BlobContainerClient(new Uri(manifestUri));
                var principals = site.Site().Principals;
                var groups = principals.Where(p => p.PrincipalType == (int)Utilities.PrincipalType.SharePointGroup).ToList();
                var map = new XElement(U + "UserGroupMap",
                    new XElement(U + "Users", principals.Except(groups).Select(p => new XElement(U + "User", new XAttribute("Id", p.Id), new XAttribute("Name", p.Title ?? string.Empty),
                        new XAttribute("Login", p.LoginName ?? string.Empty), new XAttribute("Email", p.Email ?? string.Empty),
                        new XAttribute("IsDomainGroup", p.PrincipalType == (int)Utilities.PrincipalType.SecurityGroup), new XAttribute("IsSiteAdmin", p.IsSiteAdmin)))),
                    new XElement(U + "Groups", groups.Select(g => new XElement(U + "Group", new XAttribute("Id", g.Id), new XAttribute("Name", g.Title ?? string.Empty),
                        g.Members.Select(m => new XElement(U + "Member", new XAttribute("UserId", m)))))));
                logs.Add(Upload(container, jobId, "Export.extended.xml", map, key));

                var package = new XElement(M + "SPObjects");
                var scopes = new Dictionary<Guid, List<RoleAssignmentRecord>>();
                var libraries = new HashSet<Guid>();
                foreach (var (web, location, folder) in folders.Where(f => f.List != null))
                {
                    var list = SpLists.Read(location, true);
                    var webRecord = web.Web();
                    var listScope = Scope(location, list, null, scopes);
                    if (libraries.Add(list.Id))
                    {
                        package.Add(SpObject(list.Id, "SPDocumentLibrary", webRecord.Id, web, location.Reference.Url, new XElement(M + "DocumentLibrary",
                            new XAttribute("Id", list.Id), new XAttribute("Title", list.Title), new XAttribute("RootFolderId", list.RootFolderId), new XAttribute("RootFolderUrl", location.RootUrl),
                            new XAttribute("ScopeId", listScope), new XAttribute("BaseType", list.BaseType), new XAttribute("EnableVersioning", list.EnableVersioning),
                            new XAttribute("Created", list.Created), new XAttribute("Modified", list.LastItemModifiedDate))));
                        objects++;
                    }

                    var under = folder?.Item.Path;
                    foreach (var item in list.Items.Where(i => under == null || i.Path.StartsWith(under + "/", StringComparison.Ordinal))
                                 .Where(i => !directOnly || Parent(i) == under).OrderBy(i => i.Path, StringComparer.Ordinal))
                    {
                        var parentId = Parent(item) is { } parent ? list.Items.First(i => i.Path == parent).UniqueId : list.RootFolderId;
                        var url = location.Reference.Url + "/" + item.Path;
                        var people = new object[]
                        {
                            new XAttribute("Id", item.UniqueId), new XAttribute("Url", url), new XAttribute("Name", SpSites.LeafName(url)), new XAttribute("ParentWebId", webRecord.Id),
                            new XAttribute("ParentWebUrl", web.Url), new XAttribute("ListItemIntId", item.Id), new XAttribute("Author", item.AuthorId), new XAttribute("ModifiedBy", item.EditorId),
                            new XAttribute("TimeCreated", item.Created), new XAttribute("TimeLastModified", item.Modified),
                        };
                        package.Add(item.IsFolder
                            ? SpObject(item.UniqueId, "SPFolder", parentId, web, url, new XElement(M + "Folder", people, new XAttribute("ParentFolderId", parentId), new XAttribute("ContainingDocumentLibrary", list.Id)))
                            : SpObject(item.UniqueId, "SPFile", parentId, web, url, new XElement(M + "File", people, new XAttribute("ListId", list.Id), new XAttribute("ParentId", parentId),
                                new XAttribute("Version", item.UIVersionLabel), new XAttribute("Size", item.Size), new XAttribute("ContentLength", item.Size))));
                        package.Add(SpObject(item.UniqueId, "SPListItem", list.Id, web, url, new XElement(M + "ListItem",
                            new XAttribute("Id", item.UniqueId), new XAttribute("DocId", item.UniqueId), new XAttribute("IntId", item.Id), new XAttribute("Name", SpSites.LeafName(url)),
                            new XAttribute("FileUrl", url), new XAttribute("DirName", SpSites.ParentUrl("/" + url).TrimStart('/')), new XAttribute("DocType", item.IsFolder ? "Folder" : "File"),
                            new XAttribute("ParentFolderId", parentId), new XAttribute("ParentListId", list.Id), new XAttribute("ParentWebId", webRecord.Id),
                            new XAttribute("ScopeId", Scope(location, list, item, scopes)), new XAttribute("Version", item.UIVersionLabel), new XAttribute("Author", item.AuthorId),
                            new XAttribute("ModifiedBy", item.EditorId), new XAttribute("TimeCreated", item.Created), new XAttribute("TimeLastModified", item.Modified),
                            new XElement(M + "Fields", item.Values.Select(v => new XElement(M + "Field", new XAttribute("Name", v.Key), new XAttribute("Value", SpItems.Text(v.Value?.ToValue()) ?? string.Empty)))))));
                        objects += 2;
                    }
                }

                package.Add(new XElement(M + "DeploymentRoles", site.Site().RoleDefinitions.Select(r => new XElement(M + "Role",
                    new XAttribute("RoleId", r.Id), new XAttribute("Title", r.Name), new XAttribute("Type", ((RoleType)r.RoleTypeKind).ToString())))));
                package.Add(new XElement(M + "DeploymentRoleAssignments", scopes.Select(scope => new XElement(M + "RoleAssignment", new XAttribute("ScopeId", scope.Key),
                    scope.Value.SelectMany(a => a.RoleDefinitionIds.Select(role => new XElement(M + "Assignment", new XAttribute("RoleId", role), new XAttribute("PrincipalId", a.PrincipalId))))))));
                logs.Add(Upload(container, jobId, "Export-1.extended.xml", package, key));
            }
            catch (Exception ex)
            {
                logs.Add(SpMigrationImport.Log("JobFatalError", jobId, new { ex.Message }));
                return logs;
            }

            // TotalErrors is fixed at 0 here. Any failure aborts the whole export with
            // JobFatalError instead of being counted per object and letting the job continue.
            logs.Add(SpMigrationImport.Log("JobEnd", jobId, new { ObjectsProcessed = objects.ToString(CultureInfo.InvariantCulture), TotalErrors = 0 }));
            return logs;
        }

        private static string Parent(ItemRecord item) => item.Path.Contains('/') ? item.Path.Substring(0, item.Path.LastIndexOf('/')) : null;

        private static XElement SpObject(Guid id, string type, Guid parentId, WebLocation web, string url, XElement item) =>
            new XElement(M + "SPObject", new XAttribute("Id", id), new XAttribute("ObjectType", type), new XAttribute("ParentId", parentId),
                new XAttribute("ParentWebId", web.Web().Id), new XAttribute("ParentWebUrl", web.Url), new XAttribute("Url", url), item);

        /// <summary>
        /// The scope of an item's permissions (of the list's when the item is null): the item or folder with its own
        /// role assignments, else the list, else the web that has them; its assignments are kept by its id.
        /// </summary>
        private static Guid Scope(ListLocation location, ListRecord list, ItemRecord item, Dictionary<Guid, List<RoleAssignmentRecord>> scopes)
        {
            var owner = item == null ? null : list.Items.Where(i => i.HasUniqueRoleAssignments && (i == item || item.Path.StartsWith(i.Path + "/", StringComparison.Ordinal)))
                .OrderByDescending(i => i.Path.Length).FirstOrDefault();
            var (id, assignments) = owner != null ? (owner.UniqueId, owner.RoleAssignments)
                : list.HasUniqueRoleAssignments ? (list.Id, list.RoleAssignments) : (WebScope(location.Web), SpSites.EffectiveAssignments(location.Web));
            var scope = SpStore.StableId("scope:" + id);
            scopes[scope] = assignments;
            return scope;
        }

        private static Guid WebScope(WebLocation web)
        {
            for (var current = web; ; current = current.ParentWeb())
            {
                var record = current.Web();
                if (record.HasUniqueRoleAssignments || current.IsRootWeb)
                {
                    return record.Id;
                }
            }
        }

        /// <summary>Writes a manifest into the container, encrypted when there is a key; returns its upload's log.</summary>
        private static string Upload(BlobContainerClient container, Guid jobId, string name, XElement manifest, byte[] key)
        {
            var content = System.Text.Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), manifest).ToString());
            var metadata = new Dictionary<string, string>();
            if (key is { Length: > 0 })
            {
                using var aes = Aes.Create();
                aes.Key = key;
                var iv = RandomNumberGenerator.GetBytes(16);
                content = aes.EncryptCbc(content, iv);
                metadata["IV"] = Convert.ToBase64String(iv);
            }

            var path = jobId + "/" + name;
            container.GetBlobClient(path).Upload(new BinaryData(content), new Azure.Storage.Blobs.Models.BlobUploadOptions { Metadata = metadata });
            return SpMigrationImport.Log("FinishManifestFileUpload", jobId, new { ManifestFileName = path });
        }
    }
}
