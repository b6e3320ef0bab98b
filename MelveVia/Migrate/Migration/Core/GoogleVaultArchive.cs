namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Reporting layout category for Google Vault archives.
/// </summary>
public class GoogleVaultArchive : ReportingLayoutCategoryAttribute
{
}
