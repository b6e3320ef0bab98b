/*
 * Declares a factory that creates a Vault document exporter for one message id.
 */
namespace MelveVia.Migrate.Migration.Google.Vault;

public interface IGoogleVaultDocumentExporterFactory
{
    IGoogleVaultDocumentExporter CreateExporter(string messageId);
}
