/*
 * Shared fixed names, algorithm labels, a page size and a container-name pattern for Azure storage
 * migration.
 */
namespace MelveVia.Migrate.Migration.Azure;

public static class AzureStorageConstants
{
    public const string ENCRYPTION_METADATA_NAME = "encryptiondata";
    /// <summary>
    /// Matches "logs-1" but rejects "-logs" and "Logs".
    /// </summary>
    public const string REGEX_CONTAINER_NAME = "^[a-z0-9][a-z0-9-]*$";
    public const string RSA_KEY_WRAP_ALGORITHM_NAME = "RSA-OAEP";
    public const int PAGE_SIZE = 1000;
    public const string SUPPORTED_OLD_VERSION_ENCRYPT_ALGORITHM = "A256KW";
    public const string CUSTOM_ENCRYPTION_KEY_NAME = "cm-azure-encryption-key";
}
