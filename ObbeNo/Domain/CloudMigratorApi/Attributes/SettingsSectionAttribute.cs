using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.CloudMigratorApi.Attributes;

/// <summary>
/// The section of the settings page that shows a setting; a setting shown in another section for
/// one source or destination platform carries one more attribute naming that platform.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class SettingsSectionAttribute : Attribute
{
    public SettingsSectionAttribute(string sectionName)
    {
        SectionName = sectionName;
    }

    public SettingsSectionAttribute(string sectionName, MigrationPlatformExport source)
        : this(sectionName)
    {
        Source = source;
    }

    public SettingsSectionAttribute(string sectionName, MigrationPlatformImport destination)
        : this(sectionName)
    {
        Destination = destination;
    }

    public string SectionName { get; }

    public MigrationPlatformExport? Source { get; }

    public MigrationPlatformImport? Destination { get; }
}
