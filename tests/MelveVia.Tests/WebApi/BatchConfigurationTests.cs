/*
 * Writes IMAP connection details into a Configuration through ConnectionConfigMapHelper. It then
 * stores the configuration as text, loads it back from a file as the worker does, and copies it
 * for a new batch. A second test uses reflection over every concrete ConnectionsDetailsBase model
 * to check that each ConnectionConfigMapAttribute names a writable Configuration property, and
 * that Apply runs for it.
 */
using System.Reflection;
using System.Text;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.ConfigurationModels.Connections;
using Xunit;

namespace MelveVia.Tests.WebApi
{
    // A batch's configuration as the web API keeps it: its connections written into the engine's
    // Configuration along their ConnectionConfigMap names, stored as the settings file that
    // Configuration.Load reads in the worker.
    public class BatchConfigurationTests
    {
        [Fact]
        public void An_imap_source_written_by_the_web_api_is_what_the_worker_loads_and_a_copied_batch_keeps_it()
        {
            var batchId = Guid.NewGuid();
            var configuration = new Configuration { MigrationPlatform = MigrationPlatformExport.Imap, MigrationPlatformImport = MigrationPlatformImport.AzureStorage };
            ConnectionConfigMapHelper.Apply(configuration, new ConnectionDetailsImapModel { ServerAddress = "imap.example.com", Port = 993, StartTls = true, TestName = "tester" }, PlatformConnectionType.Source);
            // Destination-side IMAP details are applied too, but the loaded IMAP settings below
            // must still be the source's.
            ConnectionConfigMapHelper.Apply(configuration, new ConnectionDetailsImapModel { ServerAddress = "ignored.example.com" }, PlatformConnectionType.Destination);

            // The batch id passed here is expected back as the loaded ApplicationName.
            var stored = ConfigurationUtils.SerializeConfiguration(configuration, batchId);
            var file = Path.Combine(Path.GetTempPath(), batchId + ".xml");
            File.WriteAllText(file, stored, Encoding.UTF8);
            var loaded = new Configuration();
            // Load reads from a path, so the text is written to a temporary file named after the
            // batch first.
            loaded.Load(file, initialiseLogger: false, slaveSide: true);
            File.Delete(file);

            // StartTls is expected to arrive as ImapSSL, and Port as ImapServerPort.
            Assert.Equal(("imap.example.com", 993, true, "tester"), (loaded.ImapServerAddress, loaded.ImapServerPort, loaded.ImapSSL, loaded.ImapTestName));
            Assert.Equal(batchId.ToString(), loaded.ApplicationName);
            // The copy takes the stored text, the old and the new batch ids and a new name. It
            // must carry the new name while keeping the IMAP server.
            var copy = ConfigurationUtils.DeserializeConfiguration(ConfigurationUtils.CopyConfigurationForNewBatch(stored, batchId, Guid.NewGuid(), "Copy"), batchId, false);
            Assert.Equal(("Copy", "imap.example.com"), (copy.ConfigurationName, copy.ImapServerAddress));
        }

        [Fact]
        public void Every_connection_setting_names_a_configuration_property_it_can_be_written_to()
        {
            // Collects one entry for each mapping attribute on each property of each concrete
            // subclass, so a property with several attributes yields several entries.
            var mappings = typeof(ConnectionsDetailsBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(ConnectionsDetailsBase)) && !t.IsAbstract)
                .SelectMany(t => t.GetProperties().SelectMany(p => p.GetCustomAttributes<ConnectionConfigMapAttribute>().Select(a => (Model: t, Setting: p, Map: a))))
                .ToList();

            // Keeps the loop below from passing vacuously if the scan finds no mappings.
            Assert.NotEmpty(mappings);
            foreach (var (model, setting, map) in mappings)
            {
                // GetProperty finds only public properties, and the property must also have a
                // setter.
                var target = typeof(Configuration).GetProperty(map.PropertyName);
                Assert.True(target is { CanWrite: true }, $"{model.Name}.{setting.Name} names {map.PropertyName}, which Configuration lacks");
                // Each model must have a parameterless constructor. Apply on a default instance
                // must not throw for the mapping's connection type.
                var details = Activator.CreateInstance(model)!;
                var configuration = new Configuration();
                ConnectionConfigMapHelper.Apply(configuration, (ConnectionsDetailsBase)details, map.PlatformConnectionType);
            }
        }
    }
}
