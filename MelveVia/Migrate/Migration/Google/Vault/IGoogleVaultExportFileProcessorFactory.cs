/*
 * Declares a factory that supplies an export file processor without taking any arguments.
 */
namespace MelveVia.Migrate.Migration.Google.Vault;

public interface IGoogleVaultExportFileProcessorFactory
{
    IGoogleVaultExportFileProcessor GetExportFileProcessor();
}
