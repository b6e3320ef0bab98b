/*
 * Serializable exception with the standard empty, message, and message-plus-inner-exception
 * constructors, each passing straight to Exception.
 */
namespace MelveVia.Migrate.Migration.Google.Vault;

[Serializable]
public class GoogleVaultExportException : Exception
{
    public GoogleVaultExportException()
    {
    }

    public GoogleVaultExportException(string message)
        : base(message)
    {
    }

    public GoogleVaultExportException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
