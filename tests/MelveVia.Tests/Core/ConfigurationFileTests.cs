/*
 * Round-trips a batch's Configuration through its XML form in memory and checks what comes back.
 * SaveAndLoad writes with SaveXml, rewinds the same stream and reads it into a new Configuration
 * with LoadXml. The tests check several things. Users, folders, partial-migration ids and
 * platforms must load back. A storage key must not appear in the written text. A platform the
 * loader refuses makes the round trip throw. Platform names that are no member still load to enum
 * values.
 */
using System.Text;
using MelveVia.Migrate.Migration.Core;
using Xunit;

namespace MelveVia.Tests.Core
{
    // The web API writes a batch's settings file with Configuration.Save; the worker reads it back
    // with Configuration.Load, finds its user and picks the exporter by platform.
    public class ConfigurationFileTests
    {
        /// <summary>
        /// Returns the loaded copy and hands out the written XML as text, so a test can also check
        /// what must not appear in the file itself.
        /// </summary>
        private static Configuration SaveAndLoad(Configuration saved, out string xml)
        {
            using var stream = new MemoryStream();
            saved.SaveXml(stream);
            xml = Encoding.UTF8.GetString(stream.ToArray());
            // Writing leaves the MemoryStream positioned at its end; without the rewind LoadXml
            // would begin reading past all the data just written.
            stream.Position = 0;
            var loaded = new Configuration();
            loaded.LoadXml(stream, initialiseLogger: false);
            return loaded;
        }

        [Fact]
        public void A_saved_settings_file_loads_back_with_its_platforms_users_and_secrets()
        {
            var saved = new Configuration
            {
                ApplicationName = "app-1",
                ConfigurationName = "Batch A",
                MigrationPhase = MigrationPhase.Delta,
                MigrationPlatform = MigrationPlatformExport.FileSystem,
                MigrationPlatformImport = MigrationPlatformImport.AzureStorage,
                IncludedFolders = new List<string> { "Inbox", "Projects" },
                EncryptPasswords = true,
                SharePointOnlineMigrationApiStorageAccountKey = "key-123",
            };
            // This entry is saved as SharedDrive and asserted below to load as TeamDrive, so the
            // two must compare equal after the round trip.
            saved.UserConfigurations.Add(new UserConfiguration(saved) { ExportName = "ann@source.test", ImportName = "ann", ObjectType = UserType.SharedDrive });
            saved.UserConfigurations.Add(new UserConfiguration(saved) { ExportName = "bob@source.test", ImportName = "bob" });
            saved.PartialMigration.Enabled = true;
            saved.PartialMigration.Mails.Add("mail-7");

            Configuration loaded = SaveAndLoad(saved, out string xml);

            Assert.True(loaded.Loaded);
            // FileSystem was saved and DiskImport is expected: Enum.Parse of the stored name gives
            // DiskImport, so both names stand for one value.
            Assert.Equal(MigrationPlatformExport.DiskImport, loaded.MigrationPlatform);
            Assert.Equal(MigrationPlatformImport.AzureStorage, loaded.MigrationPlatformImport);
            Assert.Equal(("app-1", "Batch A", MigrationPhase.Delta), (loaded.ApplicationName, loaded.ConfigurationName, loaded.MigrationPhase));
            Assert.Equal(new[] { "Inbox", "Projects" }, loaded.IncludedFolders);
            Assert.Equal(UserType.TeamDrive, loaded.LocateProcessingUser("ann").ObjectType);
            // The lookup uses a differently cased export name and still finds the entry, so export
            // names match here regardless of case.
            Assert.Equal("bob@source.test", loaded.LocateUserFromExportName("BOB@source.test").ExportName);
            // The ids added to PartialMigration.Mails, with partial migration enabled, are read
            // back through PartialMigrationMailIds.
            Assert.Equal(new[] { "mail-7" }, loaded.PartialMigrationMailIds);
            Assert.Equal("key-123", loaded.SharePointOnlineMigrationApiStorageAccountKey);
            // With EncryptPasswords set the key loads back unchanged, yet its plain text must not
            // occur anywhere in the saved XML.
            Assert.DoesNotContain("key-123", xml);
        }

        [Fact]
        public void A_group_entry_keeps_the_names_its_group_type_keeps()
        {
            var configuration = new Configuration { MigrationPlatform = MigrationPlatformExport.Office365, MigrationPlatformImport = MigrationPlatformImport.Office365 };
            var team = new InternalSystemGroup { Id = "Sales@contoso.com", ImportId = "Sales Team", ExportUserType = UserType.MicrosoftTeam, ImportUserType = UserType.MicrosoftTeam };

            // Built from a group rather than set by hand: the group's Id becomes the export name,
            // its ImportId the import name and its user type the object type.
            var user = new UserConfiguration(configuration, team);

            Assert.Equal(("Sales@contoso.com", "Sales Team", UserType.MicrosoftTeam), (user.ExportName, user.ImportName, user.ObjectType));
        }

        [Fact]
        public void A_file_naming_a_platform_that_is_not_supported_is_turned_down()
        {
            var saved = new Configuration { ApplicationName = "app-2", MigrationPlatform = MigrationPlatformExport.GroupWise2014 };

            // Saving succeeds; it is the load that throws, and with the project's own
            // PlatformNotSupportedException, not the System type of that name.
            Assert.Throws<MelveVia.Migrate.Migration.Core.PlatformNotSupportedException>(() => SaveAndLoad(saved, out _));
        }

        [Fact]
        public void An_unknown_platform_name_falls_back_to_the_enum_default()
        {
            // A hand-written file: Lotus123 is no member of the export enum and loads as
            // GoogleAppsMigration, while GoogleDrive loads as GoogleApps.
            string xml = "<MelveVia version=\"1.0\" encrypt=\"False\"><add><Global MigrationPlatform=\"Lotus123\" MigrationPlatformImport=\"GoogleDrive\" /></add></MelveVia>";
            var loaded = new Configuration();
            loaded.LoadXml(new MemoryStream(Encoding.UTF8.GetBytes(xml)), initialiseLogger: false);

            Assert.Equal(MigrationPlatformExport.GoogleAppsMigration, loaded.MigrationPlatform);
            Assert.Equal(MigrationPlatformImport.GoogleApps, loaded.MigrationPlatformImport);
        }
    }
}
