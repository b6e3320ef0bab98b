using MelveVia.Migrate.Common;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Prepares a batch's configuration for a run. This half holds the key encryption the migration
/// service uses for the instance id it stores in the global settings.
/// </summary>
public partial class ConfigurationPreprocessor
{
    private const string KeyEncryptionKey = "ObbeNo.Domain.ConfigurationManagment.ConfigurationPreprocessor";

    /// <summary>
    /// The key encrypted with StringUtil's current version; an empty key stays empty.
    /// </summary>
    public static string EncryptKey(string key)
    {
        return string.IsNullOrEmpty(key) ? key : StringUtil.EncStr(key, KeyEncryptionKey);
    }
}
