namespace MelveVia.Migrate.Migration.Azure;

/// <summary>
/// Names of the blobs the Azure storage service keeps.
/// </summary>
public static class AzureClientUtils
{
    /// <summary>
    /// The name prefix of blobs that may hold encrypted content. The service writes encrypted
    /// blobs under their own object names, so every blob may be one: while encryption is set up,
    /// a blob is read with the encryption settings first and as a plain blob if that fails.
    /// </summary>
    public const string ShadowBlobNamePrefix = "";
}
