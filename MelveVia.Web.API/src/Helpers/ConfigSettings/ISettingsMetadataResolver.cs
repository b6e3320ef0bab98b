/*
 * Builds a string-keyed dictionary of SettingWithMetadata from a data object, its default
 * counterpart, a SettingsType, and the source and destination platforms.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using ObbeNo.Common.Enums;
using System.Collections.Generic;

namespace MelveVia.Web.API.Helpers.ConfigSettings;

public interface ISettingsMetadataResolver
{
    public Dictionary<string, SettingWithMetadata> GenerateSettings(
        object data,
        object defaultData,
        SettingsType settingsType,
        MigrationPlatformExport source,
        MigrationPlatformImport destination
    );
}
