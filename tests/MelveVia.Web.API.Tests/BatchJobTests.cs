/*
 * Adds a batch whose configuration has a subject tag and links it to source and destination
 * platform connections by SQL. It then reads the batch's settings, saves one section, and reads
 * the stored configuration back from the database. A batch added without a configuration argument
 * is answered NotFound by the settings endpoint.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.ConfigurationManagment;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API, over HTTP: a batch's settings (api/BatchConfigSettings),
    // kept in the batch's configuration, the engine's settings file.
    public class BatchJobTests : IClassFixture<WebApiHost>
    {
        private readonly WebApiHost _host;

        public BatchJobTests(WebApiHost host) => _host = host;

        [PostgresFact]
        public async Task A_batchs_settings_are_read_for_its_platforms_and_a_saved_section_lands_in_its_configuration()
        {
            var client = await _host.SignedIn();
            var batchId = _host.AddBatch(ConfigurationUtils.SerializeConfiguration(new Configuration { AppointmentSubjectTag = "[old]" }, Guid.Empty));
            // One statement finds the customer of the batch's project and inserts an IMAP source
            // row (connection type 0) and an Office 365 destination row (type 1) for it. It then
            // points the batch at both rows and returns ok, so Scalar has a value to read. The row
            // names include the batch id, so rows from separate runs differ.
            var connections = _host.Scalar<string>($@"
WITH c AS (SELECT p.CustomerId FROM Configurations b JOIN Projects p ON p.Id = b.ProjectId WHERE b.Id = '{batchId}'),
s AS (INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType, TestStatus) SELECT CustomerId, 'imap {batchId}', 'example.com', {(int)MigrationPlatformExport.Imap}, 0, 0 FROM c RETURNING Id),
d AS (INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType, TestStatus) SELECT CustomerId, 'm365 {batchId}', 'example.com', {(int)MigrationPlatformImport.Office365}, 1, 0 FROM c RETURNING Id)
UPDATE Configurations SET SourceConnectionId = (SELECT Id FROM s), DestinationConnectionId = (SELECT Id FROM d) WHERE Id = '{batchId}' RETURNING 'ok'");

            var read = await client.GetFromJsonAsync<JsonElement>($"/api/BatchConfigSettings/{batchId}");
            // Only the appointment subject tag is sent in the general advanced section.
            var saved = await client.PostAsJsonAsync("/api/BatchConfigSettings/save-general-advanced-settings", new { configurationId = batchId, generalAdvancedSettings = new { appointmentSubjectTag = "[migrated]" } });
            // The stored XML is read straight from the Configurations table, not through the API,
            // so the check covers what was persisted.
            var stored = ConfigurationUtils.DeserializeConfiguration(_host.Scalar<string>($"SELECT Configuration FROM Configurations WHERE Id = '{batchId}'"), batchId, false);

            Assert.Equal("ok", connections);
            Assert.Contains("[old]", read.GetProperty("settings").GetProperty("generalAdvMetadata").GetRawText());
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            Assert.Equal("[migrated]", stored.AppointmentSubjectTag);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/BatchConfigSettings/{_host.AddBatch()}")).StatusCode);
        }
    }
}
