namespace ObbeNo.Domain.Crypto;

/// <summary>
/// Values the services share about the stored data.
/// </summary>
public static class GlobalConsts
{
    /// <summary>
    /// The version of the encryption of the stored secrets (StringUtil's "v3:" values); the global
    /// settings record the version the data was last brought to.
    /// </summary>
    public const string LATEST_ENCRYPTION_VERSION = "v3";
}
