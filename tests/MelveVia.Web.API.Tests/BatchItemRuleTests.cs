/*
 * Drives the started web API over HTTP with a signed-in client, creating batches and items through
 * its endpoints and checking the database directly with SQL through the host. The first two tests
 * need a database, while the third calls AllowedActionsHelper and
 * MigrationItemPropertiesConfiguration in memory. The shared helpers work as steps: Batch adds a
 * batch with an IMAP source, AddItem posts one item, and ItemId reads an id back by import name.
 * Items returns the stored items, and Upload returns the relative path that the import endpoints
 * take.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Helpers.ControllerHelpers;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Utils;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The rules a batch's items rest on: an item is reached only through its own batch, a users
    // file's rows become items (their passwords taken, kept or generated), and the platforms of a
    // batch decide which kinds of item it offers and what content they carry.
    public class BatchItemRuleTests : IClassFixture<WebApiHost>
    {
        private readonly WebApiHost _host;

        public BatchItemRuleTests(WebApiHost host) => _host = host;

        [PostgresFact]
        public async Task An_item_of_another_batch_is_not_found_through_this_one_and_nothing_is_changed()
        {
            var client = await _host.SignedIn();
            // Two batches, each with one item, so the second batch's item is foreign to the first.
            var (own, other) = (Batch(), Batch());
            await AddItem(client, own, "ann@example.com");
            await AddItem(client, other, "bob@example.com");
            var (annId, bobId) = (ItemId(own, "ann@example.com"), ItemId(other, "bob@example.com"));

            // One id from each batch in a single delete: the whole request is answered NotFound.
            var mixed = await client.PostAsJsonAsync("/api/BatchMigrationItems/delete-migration-items", new { configurationId = own, migrationItemIds = new[] { annId, bobId } });
            var foreign = await client.PutAsJsonAsync("/api/BatchMigrationItems/update-migration-item", new { configurationId = own, migrationItemId = bobId, exportName = "bob", importName = "bob2@example.com" });
            // The same id twice is accepted, so duplicates in the list do not cause NotFound.
            var repeated = await client.PostAsJsonAsync("/api/BatchMigrationItems/delete-migration-items", new { configurationId = own, migrationItemIds = new[] { annId, annId } });

            Assert.Equal(HttpStatusCode.NotFound, mixed.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, foreign.StatusCode);
            // The foreign item keeps its import name after the refused update.
            Assert.Equal("bob@example.com", _host.Scalar<string>($"SELECT ImportName FROM MigrationItems WHERE Id = {bobId}"));
            Assert.Equal(HttpStatusCode.OK, repeated.StatusCode);
            // After the repeated delete, the own batch has no items left.
            Assert.Equal(0L, _host.Scalar<long>($"SELECT count(*) FROM MigrationItems WHERE ConfigurationId = '{own}'"));
        }

        [PostgresFact]
        public async Task A_users_files_rows_of_the_batchs_type_are_previewed_and_imported_over_its_items_with_their_passwords()
        {
            var client = await _host.SignedIn();
            var batch = Batch();
            // The existing item is given a password. AddItem derives its export name, which
            // matches the export name in the file's first row.
            await AddItem(client, batch, "ann@example.com", "Old-Passw0rd");
            // The batch type is set to User directly in the database, so rows of other object
            // types are filtered out of the file.
            _host.Execute($"UPDATE Configurations SET MigrationItemsBatchType = {(int)UserType.User} WHERE Id = '{batch}'");
            // Tab-separated with a header and four rows: the existing item with an empty password,
            // a new item with a password, a new item without one, and a Resource row.
            var path = await Upload(client, "ExportName\tExportObjectType\tImportName\tPassword\n" +
                "ann@old.example\tUser\tann@example.com\t\ncarl@old.example\tUser\tcarl@example.com\tCarls-Passw0rd\n" +
                "dave@old.example\tUser\tdave@example.com\t\nroom@old.example\tResource\troom@example.com\t\n");
            // A file without the ExportObjectType column; importing it is answered BadRequest.
            var noType = await Upload(client, "ExportName\tImportName\nx@old.example\tx@example.com\n");

            // Preview takes fileName while import takes filePath; both get the relative path
            // returned by Upload.
            var preview = await client.PostAsJsonAsync("/api/BatchMigrationItems/preview-filtered-users-from-file", new { configurationId = batch, fileName = path });
            var imported = await client.PostAsJsonAsync("/api/BatchMigrationItems/import-users-from-file", new { configurationId = batch, filePath = path });
            var refused = await client.PostAsJsonAsync("/api/BatchMigrationItems/import-users-from-file", new { configurationId = batch, filePath = noType });

            var body = await preview.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(4, body.GetProperty("totalRowsInFile").GetInt32());
            // All four rows are counted, but only the three User rows become items. The existing
            // item with an empty file password is Kept, a password in the file is Imported, and a
            // new item without one is Generated.
            Assert.Equal(["Kept", "Imported", "Generated"], body.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("passwordOutcome").GetString()));
            Assert.Equal(HttpStatusCode.OK, imported.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal(["ann@example.com", "carl@example.com", "dave@example.com"], Items(batch).Select(i => i.ImportName));
            var passwords = Items(batch).Select(i => i.Password).ToList();
            Assert.Equal("Old-Passw0rd", passwords[0]);
            Assert.Equal("Carls-Passw0rd", passwords[1]);
            // The generated password for the third item has 10 characters.
            Assert.Equal(10, passwords[2]!.Length);
        }

        /// <summary>
        /// A plain Fact, so it runs without a database.
        /// </summary>
        [Fact]
        public void The_platforms_of_a_batch_decide_the_kinds_of_item_it_offers_and_their_content()
        {
            var allowed = new AllowedActionsHelper();

            var googleToMicrosoft = allowed.BuildAllowedActionsModel(MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.Office365);
            var imapToGoogle = allowed.BuildAllowedActionsModel(MigrationPlatformExport.Imap, MigrationPlatformImport.GoogleApps);
            var microsoftToGoogle = allowed.BuildAllowedActionsModel(MigrationPlatformExport.Office365, MigrationPlatformImport.GoogleApps);

            // Google to Microsoft offers spaces, shared drives and teams but no automatic import
            // of items. IMAP to Google offers users with automatic import, and none of resources,
            // groups or spaces.
            Assert.True(googleToMicrosoft.AddGoogleSpace && googleToMicrosoft.AddSharedDrive && googleToMicrosoft.MigrateSelectedAsMicrosoftTeam);
            Assert.False(googleToMicrosoft.AllowAutoImportBatchItems);
            Assert.True(imapToGoogle.MigrateSelectedAsUser && imapToGoogle.AllowAutoImportBatchItems);
            Assert.False(imapToGoogle.AddResource || imapToGoogle.AddGroup || imapToGoogle.MigrateSelectedAsGoogleSpace);
            Assert.True(microsoftToGoogle.AddMicrosoftTeam && microsoftToGoogle.MigrateSelectedAsGoogleSpace && microsoftToGoogle.MigrateSelectedToSharedDrive);

            var imapUser = MigrationItemPropertiesConfiguration.GetFieldsConfiguration(MigrationPlatformExport.Imap, MigrationPlatformImport.GoogleApps,
                UserType.User, UserType.User, RecoverableItemsMigration.None, false);
            var recoverableOnly = MigrationItemPropertiesConfiguration.GetFieldsConfiguration(MigrationPlatformExport.Office365, MigrationPlatformImport.Office365,
                UserType.User, UserType.User, RecoverableItemsMigration.RecoverableItemsOnly, false);
            // GetFieldsConfiguration returns a column-to-flag map. For IMAP users, and for Office
            // 365 users set to recoverable items only, Mail is the only column set to true.
            Assert.Equal([MigrationItemColumnName.Mail], imapUser.Where(c => c.Value).Select(c => c.Key));
            Assert.Equal([MigrationItemColumnName.Mail], recoverableOnly.Where(c => c.Value).Select(c => c.Key));
            // With the import type Unknown, a Microsoft team going from Office 365 to Google Apps
            // maps to GoogleSpace.
            Assert.Equal(UserType.GoogleSpace, MigrationItemPropertiesConfiguration.MapImportTypeNoneDefault(MigrationPlatformExport.Office365,
                MigrationPlatformImport.GoogleApps, UserType.MicrosoftTeam, UserType.Unknown));
        }

        /// <summary>
        /// Every batch these tests add carries a configuration serialised with an IMAP source and
        /// an empty Guid.
        /// </summary>
        private Guid Batch() => _host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration { MigrationPlatform = MigrationPlatformExport.Imap }, Guid.Empty));

        // The batch's items as the program reads them (passwords decrypted).
        private List<ObbeNo.DataAccess.Models.MigrationItem> Items(Guid batch)
        {
            // The repository is resolved in its own scope, which is disposed when the method
            // returns, after ToList has read the items.
            using var scope = _host.Services.CreateScope();
            return scope.ServiceProvider.GetRequiredService<IMigrationItemRepository>().GetByConfigurationId(batch).ToList();
        }

        /// <summary>
        /// Items are addressed by batch and import name, since each test gives its items distinct
        /// import names.
        /// </summary>
        private int ItemId(Guid batch, string importName) => _host.Scalar<int>($"SELECT Id FROM MigrationItems WHERE ConfigurationId = '{batch}' AND ImportName = '{importName}'");

        private static async Task AddItem(HttpClient client, Guid batch, string importName, string password = "")
        {
            var response = await client.PostAsJsonAsync("/api/BatchMigrationItems/add-migration-item",
                new { configurationId = batch, exportName = importName.Replace("example.com", "old.example"), importName, password, migrate = true, mail = true });
            // Every add must return OK, so a failed set-up stops the test here.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        private static async Task<string> Upload(HttpClient client, string content)
        {
            // The file goes in the UploadedFile form field as users.csv with a text/csv type, and
            // the Accept field carries .csv.
            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
            file.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
            form.Add(file, "UploadedFile", "users.csv");
            form.Add(new StringContent(".csv"), "Accept");
            var response = await client.PostAsync("/api/FileUpload/upload", form);
            // The relativePath in the response is the handle later passed to the preview and
            // import endpoints.
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("relativePath").GetString()!;
        }
    }
}
