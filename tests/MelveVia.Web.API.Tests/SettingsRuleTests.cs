/*
 * Checks how settings objects become the settings page's metadata and which values the general
 * advanced validator accepts. Each metadata test builds a settings object with some fields set and
 * a defaults object. It passes both to GenerateSettings with a settings type and an export/import
 * platform pair, then reads entries keyed by camel-cased property name.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Helpers.ConfigSettings;
using ObbeNo.Common.Enums;
using ObbeNo.Localization;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The rules the batch settings rest on: the settings page's metadata (values against their
    // defaults, secrets, categories, choices) and the limits the settings' validators read from
    // the settings' annotations.
    public class SettingsRuleTests
    {
        /// <summary>
        /// One resolver, built on the resource localization provider, is used by every test; xUnit
        /// creates a fresh class instance for each test.
        /// </summary>
        private readonly SettingsMetadataResolver _resolver = new(new ResourceLocalizationProvider());

        [Fact]
        public void Metadata_shows_set_values_against_their_defaults_and_hides_secrets()
        {
            // ServerReadTimeout is left unset here, and its key is expected to be absent from the
            // metadata.
            var settings = new ImapExportAdvancedSettingsDto { StartTls = true, TestPassword = "secret", ServerConnectTimeout = 30, TestName = "tester" };
            var defaults = new ImapExportAdvancedSettingsDto { StartTls = false };

            var metadata = _resolver.GenerateSettings(settings, defaults, SettingsType.Source, MigrationPlatformExport.Imap, MigrationPlatformImport.GoogleApps);

            Assert.Equal(true, metadata["startTls"].Value);
            Assert.Equal(false, metadata["startTls"].DefaultValue);
            // No default set: the type's own default stands in.
            Assert.Equal(0, metadata["serverConnectTimeout"].DefaultValue);
            // A set password comes back as an empty value with IsSecretSet true, so the page
            // learns a secret exists without receiving it.
            Assert.Equal(string.Empty, metadata["testPassword"].Value);
            Assert.True(metadata["testPassword"].IsSecretSet);
            Assert.False(metadata.ContainsKey("serverReadTimeout"));
            // The category label is a localization key path, expected here for IMAP source
            // settings.
            Assert.Equal("Tabs.Categories.Category.Source.Categories.IMAP.Source", metadata["startTls"].CategoryLabel);
        }

        [Fact]
        public void Metadata_hides_the_oracle_communications_passwords()
        {
            var settings = new OracleCommunicationsExportAdvancedSettingsDto { TestPassword = "test-secret", ContactsPassword = "contacts-secret", CalendarPassword = "calendar-secret" };

            var metadata = _resolver.GenerateSettings(settings, new OracleCommunicationsExportAdvancedSettingsDto(), SettingsType.Source, MigrationPlatformExport.OracleCommunications, MigrationPlatformImport.GoogleApps);

            // All three passwords must be blanked and flagged, not only the test password.
            Assert.All(new[] { "testPassword", "contactsPassword", "calendarPassword" }, key =>
            {
                Assert.Equal(string.Empty, metadata[key].Value);
                Assert.True(metadata[key].IsSecretSet);
            });
        }

        [Fact]
        public void Enum_settings_offer_their_members_as_choices_and_ranges_come_from_the_setting()
        {
            var settings = new GeneralAdvancedSettingsDto { CollectCpuUsageInterval = 10 };

            var metadata = _resolver.GenerateSettings(settings, new GeneralAdvancedSettingsDto(), SettingsType.GeneralAdvanced, MigrationPlatformExport.Imap, MigrationPlatformImport.GoogleApps);
            // AuthenticationType holds the enum's default member, yet the dropdown is still
            // expected to list choices, so they come from the enum's members and not from the
            // chosen value.
            var imap = _resolver.GenerateSettings(new ImapExportAdvancedSettingsDto { AuthenticationType = default(ImapAuthentication) }, new ImapExportAdvancedSettingsDto(), SettingsType.Source, MigrationPlatformExport.Imap, MigrationPlatformImport.GoogleApps);

            // The bounds 5 and 600 come from the setting's annotation; the set value 10 lies
            // between them and does not change them.
            Assert.Equal(5, metadata["collectCpuUsageInterval"].MinValue);
            Assert.Equal(600, metadata["collectCpuUsageInterval"].MaxValue);
            Assert.NotEmpty(imap["authenticationType"].DropdownItems!);
        }

        [Theory]
        [InlineData(600, null, true)]
        [InlineData(601, null, false)]
        [InlineData(null, "proxy with spaces", false)]
        public void General_advanced_settings_are_checked_against_their_annotated_limits(int? cpuInterval, string? proxyAddress, bool valid)
        {
            // The validator runs on the object directly, without the resolver, so these cases
            // check its limits alone.
            var result = new GeneralAdvancedSettingsDtoValidator().Validate(new GeneralAdvancedSettingsDto { CollectCpuUsageInterval = cpuInterval, Address = proxyAddress });

            Assert.Equal(valid, result.IsValid);
        }
    }
}
