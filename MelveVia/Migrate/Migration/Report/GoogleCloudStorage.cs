namespace MelveVia.Migrate.Migration.Report;

/// <summary>
/// Marks Google Cloud Storage settings for the report's platform settings lists, beside
/// GoogleCloudStorageSettingsAttribute.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class GoogleCloudStorage : Attribute
{
}
