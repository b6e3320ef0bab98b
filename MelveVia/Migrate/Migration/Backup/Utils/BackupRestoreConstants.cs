namespace MelveVia.Migrate.Migration.Backup.Utils;

/// <summary>
/// The backup restore constants
/// </summary>
public static class BackupRestoreConstants
{
    /// <summary>
    /// Media type for JSON request bodies.
    /// </summary>
    public const string APPLICATION_JSON_MEDIA_TYPE = "application/json";

    /// <summary>
    /// Scheme name placed before the token in the authorization header.
    /// </summary>
    public const string AUTHENTICATION_HEADER_SCHEMA_BEARER = "Bearer";
}
