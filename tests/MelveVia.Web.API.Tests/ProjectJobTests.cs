/*
 * Each test drives the API through real HTTP calls and then checks the result in two ways: through
 * the status codes and JSON bodies, and through rows read back from Postgres with the host's
 * Scalar. The private helpers create connections (a Google Workspace connection first uploads a
 * JSON key), create batches and upload files as multipart forms. Each helper returns an id or a
 * response that the test passes into later calls. Requests that build on each other must run in
 * order: a connection before its project, a project before its batches, a batch before its items,
 * and an upload before the call that names its relativePath.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.ConfigurationManagment;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API, over HTTP, with the migration service started (it
    // creates a batch's database): projects (api/ConnectionsProject), batches (api/ConnectionBatches),
    // their items (api/BatchMigrationItems) and configurations (api/Configuration).
    public class ProjectJobTests : IClassFixture<WebApiWithService>
    {
        private readonly WebApiWithService _host;

        public ProjectJobTests(WebApiWithService host)
        {
            _host = host;
        }

        /// <summary>
        /// Every request is sent first and the asserts come afterwards. Later requests use ids from
        /// earlier ones, so a failed creation shows up at the first dependent assert.
        /// </summary>
        [PostgresFact]
        public async Task A_project_takes_two_sources_and_a_batch_of_each_with_items_into_its_configuration()
        {
            var client = await _host.SignedIn();
            var imap = await Connection(client, "ImapConnections", "Mail", 0, new { serverAddress = "imap.example.com", serverPort = 993, startTls = true, testUsername = "t", testPassword = "p" });
            var files = await Connection(client, "FileSystemConnections", "Shares", 0, new { migrateTopLevelFolder = true });
            // The Workspace connection needs an uploaded key file, so GoogleWorkspace uploads one
            // before it creates the connection.
            var workspace = await GoogleWorkspace(client);

            var project = await client.PostAsJsonAsync("/api/ConnectionsProject/create-project", new { name = "Move", sourceConnectionId = imap, destinationConnectionId = workspace });
            var projectId = (await project.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("projectId").GetString();
            // This name differs from the first only in case, and the assert expects Conflict, so
            // project names must be unique regardless of case.
            var again = await client.PostAsJsonAsync("/api/ConnectionsProject/create-project", new { name = "move", sourceConnectionId = imap, destinationConnectionId = workspace });
            // The file-system connection is added as a second source of the same project. The
            // Files batch below depends on that.
            var added = await client.PostAsJsonAsync("/api/ConnectionsProject/add-project-source-connection", new { projectId, sourceConnectionId = files });
            var mail = await Batch(client, projectId!, "Mail batch", imap, workspace);
            var documents = await Batch(client, projectId!, "Files batch", files, workspace);
            // This repeats an existing batch name in the same project, and a Conflict is expected.
            var sameName = await client.PostAsJsonAsync("/api/ConnectionBatches/create-connection-batch", new { projectId, batchName = "Mail batch", sourceConnectionId = imap, destinationConnectionId = workspace, migrationItemsBatchType = 100 });
            // The export name has mixed case, while the import name is lower case. The item list
            // later returns the import name exactly as given here.
            var item = await client.PostAsJsonAsync("/api/BatchMigrationItems/add-migration-item", new { configurationId = mail, exportName = "Ann@Old.Example", importName = "ann@example.com", migrate = true, mail = true });
            // The import name matches the first item's except for case. A Conflict is expected,
            // which leaves the batch with one item (totalItems is 1).
            var twice = await client.PostAsJsonAsync("/api/BatchMigrationItems/add-migration-item", new { configurationId = mail, exportName = "other@old.example", importName = "ANN@example.com", migrate = true });
            // drive = true is checked later through the Drive column of the documents batch's
            // items.
            await client.PostAsJsonAsync("/api/BatchMigrationItems/add-migration-item", new { configurationId = documents, exportName = "/shares/bob", importName = "bob@example.com", migrate = true, drive = true });
            var items = await client.GetFromJsonAsync<JsonElement>($"/api/BatchMigrationItems/migration-items?configurationId={mail}");
            var info = await client.GetAsync($"/api/Configuration/get-batch-config-info?configurationId={mail}");
            // The batch's stored configuration XML is read from the database and uploaded as a
            // file. This gives upload-configuration a configuration that the API itself produced.
            var saved = await Upload(client, "batch.xml", Encoding.UTF8.GetBytes(_host.Scalar<string>($"SELECT Configuration FROM Configurations WHERE Id = '{mail}'")));
            var file = (await saved.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("relativePath").GetString();
            // The uploaded XML matches the existing IMAP and Workspace connections. The asserts
            // expect those ids back, and the new project's Domain column set to the configuration
            // name.
            var uploaded = await client.PostAsJsonAsync("/api/ConnectionsProject/upload-configuration", new { configurationName = "Uploaded", configurationXmlFilePath = file, createNewProject = true });
            // With createNewProject false, the same upload is expected to fail with Conflict.
            var unlicensed = await client.PostAsJsonAsync("/api/ConnectionsProject/upload-configuration", new { configurationName = "Elsewhere", configurationXmlFilePath = file, createNewProject = false });

            Assert.Equal(HttpStatusCode.Created, project.StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
            Assert.Equal(HttpStatusCode.Created, added.StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, sameName.StatusCode);
            Assert.Equal(HttpStatusCode.OK, item.StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, twice.StatusCode);
            Assert.Equal(HttpStatusCode.OK, info.StatusCode);
            Assert.Equal(1, items.GetProperty("totalItems").GetInt32());
            Assert.Equal("ann@example.com", items.GetProperty("migrationItems")[0].GetProperty("importName").GetString());
            // The platforms come from each batch's stored configuration XML. They show that the
            // type of the source connection set the export platform and the type of the
            // destination set the import platform.
            Assert.Equal((MigrationPlatformExport.Imap, MigrationPlatformImport.GoogleApps), Platforms(mail));
            Assert.Equal((MigrationPlatformExport.FileSystem, MigrationPlatformImport.GoogleApps), Platforms(documents));
            Assert.Equal(1, _host.Scalar<long>($"SELECT count(*) FROM MigrationItems WHERE ConfigurationId = '{documents}' AND Drive"));
            var result = await uploaded.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal((imap, workspace), (result.GetProperty("sourceConnectionId").GetInt32(), result.GetProperty("destinationConnectionId").GetInt32()));
            Assert.Equal("Uploaded", _host.Scalar<string>($"SELECT Domain FROM Projects WHERE Id = '{result.GetProperty("projectId").GetGuid()}'"));
            Assert.Equal(HttpStatusCode.Conflict, unlicensed.StatusCode);
        }

        /// <summary>
        /// Round trip through the item export. The CSV exported from one batch is uploaded and
        /// imported into a second batch, and the zip download of the first batch is read alongside.
        /// </summary>
        [PostgresFact]
        public async Task A_batchs_items_are_exported_imported_into_another_and_downloaded_with_its_configuration()
        {
            var client = await _host.SignedIn();
            // The batch is seeded with a serialized configuration whose only set field is the IMAP
            // export platform.
            var batchId = _host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration { MigrationPlatform = MigrationPlatformExport.Imap }, Guid.Empty));
            await client.PostAsJsonAsync("/api/BatchMigrationItems/add-migration-item", new { configurationId = batchId, exportName = "ann@old.example", importName = "ann@example.com", migrate = true, password = "Secret-1" });

            var file = await client.GetByteArrayAsync($"/api/BatchMigrationItems/export-users?configurationId={batchId}&isUserExport=true");
            var download = await client.GetAsync($"/api/Configuration/download-configuration?configurationId={batchId}&withUsers=true");
            var target = _host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration { MigrationPlatform = MigrationPlatformExport.Imap }, Guid.Empty));
            var path = (await (await Upload(client, "users.csv", file)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("relativePath").GetString();
            var imported = await client.PostAsJsonAsync("/api/BatchMigrationItems/import-users-from-file", new { configurationId = target, filePath = path });

            Assert.Equal(HttpStatusCode.OK, download.StatusCode);
            // The exported file is tab separated. The row for ann carries two "User" fields in
            // front of the export name.
            Assert.Contains("\tUser\tUser\tann@old.example\t", Encoding.UTF8.GetString(file));
            Assert.Equal(HttpStatusCode.OK, imported.StatusCode);
            using var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(await download.Content.ReadAsStreamAsync());
            // Downloading with withUsers=true gives a zip with two entries.
            Assert.Equal(2, zip.Count);
            Assert.Equal("ann@example.com", _host.Scalar<string>($"SELECT ImportName FROM MigrationItems WHERE ConfigurationId = '{target}'"));
            // The password taken from the CSV is not stored as the plain text given to the first
            // batch.
            Assert.NotEqual("Secret-1", _host.Scalar<string>($"SELECT Password FROM MigrationItems WHERE ConfigurationId = '{target}'"));
        }

        /// <summary>
        /// The XML names an IMAP server and an Azure Storage account that no existing connection
        /// matches. The upload therefore has to create both connections from the file's settings
        /// and then add the file's single user as an item.
        /// </summary>
        [PostgresFact]
        public async Task An_uploaded_configuration_with_no_matching_connections_creates_them_and_its_items()
        {
            var client = await _host.SignedIn();
            var configuration = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.Imap, ImapServerAddress = "imap.upload.example", ImapServerPort = 143,
                MigrationPlatformImport = MigrationPlatformImport.AzureStorage, AzureStorageDomainNameImport = "upload.example", AzureStorageAccountNameImport = "uploads"
            };
            configuration.UserConfigurations.Add(new UserConfiguration { NodeId = Guid.NewGuid().ToString(), ExportName = "cy@upload.example", ImportName = "cy", ProcessUser = true, ProcessMail = true });
            var saved = await Upload(client, "new.xml", Encoding.UTF8.GetBytes(ConfigurationUtils.SerializeConfiguration(configuration, Guid.Empty)));
            var file = (await saved.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("relativePath").GetString();

            var uploaded = await client.PostAsJsonAsync("/api/ConnectionsProject/upload-configuration", new { configurationName = "Fresh", configurationXmlFilePath = file, createNewProject = true });
            var result = await uploaded.Content.ReadFromJsonAsync<JsonElement>();
            var source = await client.GetFromJsonAsync<JsonElement>($"/api/ImapConnections/{result.GetProperty("sourceConnectionId").GetInt32()}");
            var destination = await client.GetFromJsonAsync<JsonElement>($"/api/AzureStorageConnections/{result.GetProperty("destinationConnectionId").GetInt32()}");
            var items = await client.GetFromJsonAsync<JsonElement>($"/api/BatchMigrationItems/migration-items?configurationId={result.GetProperty("configurationId").GetGuid()}");

            Assert.Equal(HttpStatusCode.OK, uploaded.StatusCode);
            Assert.False(result.GetProperty("isExistingSourceConnection").GetBoolean());
            Assert.False(result.GetProperty("isExistingDestinationConnection").GetBoolean());
            Assert.Equal("imap.upload.example", source.GetProperty("settings").GetProperty("serverAddress").GetString());
            Assert.Equal("upload.example", destination.GetProperty("settings").GetProperty("domainName").GetString());
            Assert.Equal(1, items.GetProperty("totalItems").GetInt32());
            Assert.Equal("cy@upload.example", items.GetProperty("migrationItems")[0].GetProperty("exportName").GetString());
            var batchId = result.GetProperty("configurationId").GetGuid();
            var stored = ConfigurationUtils.DeserializeConfiguration(_host.Scalar<string>($"SELECT Configuration FROM Configurations WHERE Id = '{batchId}'"), batchId, false);
            // The stored configuration has multi-server migration switched on, and its SQL
            // connection string contains a Host= key.
            Assert.True(stored.MultiServerMigration);
            Assert.Contains("Host=", stored.SqlConnectionString);
        }

        /// <summary>
        /// Deserializes the configuration XML stored in the batch's row and returns its export and
        /// import platforms as a pair.
        /// </summary>
        private (MigrationPlatformExport, MigrationPlatformImport) Platforms(Guid batchId)
        {
            var configuration = ConfigurationUtils.DeserializeConfiguration(_host.Scalar<string>($"SELECT Configuration FROM Configurations WHERE Id = '{batchId}'"), batchId, false);
            return (configuration.MigrationPlatform, configuration.MigrationPlatformImport);
        }

        /// <summary>
        /// Creates a batch and asserts OK. The response body is the new configuration id as a bare
        /// JSON GUID.
        /// </summary>
        private static async Task<Guid> Batch(HttpClient client, string projectId, string name, int source, int destination)
        {
            var response = await client.PostAsJsonAsync("/api/ConnectionBatches/create-connection-batch",
                new { projectId, batchName = name, sourceConnectionId = source, destinationConnectionId = destination, migrationItemsBatchType = 100 });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadFromJsonAsync<Guid>();
        }

        /// <summary>
        /// Posts a connection to the given controller and asserts Created. It returns the numeric
        /// id from the body, which is the value projects and batches take as a connection id.
        /// </summary>
        private static async Task<int> Connection(HttpClient client, string controller, string name, int type, object settings)
        {
            var response = await client.PostAsJsonAsync($"/api/{controller}", new { name, connectionType = type, settings });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
        }

        private static async Task<int> GoogleWorkspace(HttpClient client)
        {
            // The key holds only a type and a client_email field. Its uploaded path becomes
            // jsonKeyPath.
            var key = Encoding.UTF8.GetBytes("{\"type\":\"service_account\",\"client_email\":\"m@example.iam.gserviceaccount.com\"}");
            var path = (await (await Upload(client, "key.json", key, "Google")).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("relativePath").GetString();
            return await Connection(client, "GoogleWorkspaceConnections", "Workspace", 1,
                new { domainName = "example.com", adminUserName = "admin@example.com", googleAuthenticationMethod = 1, jsonKeyPath = path });
        }

        /// <summary>
        /// Builds the multipart form the upload endpoint reads. The file goes in the UploadedFile
        /// part, and Accept holds the file's extension with its dot (".xml" for "batch.xml").
        /// Platform is added only when one is given. Callers read relativePath from the response.
        /// </summary>
        private static Task<HttpResponseMessage> Upload(HttpClient client, string fileName, byte[] content, string? platform = null)
        {
            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(content);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "UploadedFile", fileName);
            form.Add(new StringContent(Path.GetExtension(fileName)), "Accept");
            if (platform != null)
            {
                form.Add(new StringContent(platform), "Platform");
            }

            return client.PostAsync("/api/FileUpload/upload", form);
        }
    }
}
