/*
 * Writes single string entries into Exchange user configuration objects on the mailbox root, and
 * records each attempt as an import result under "objectName:key".
 */
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using MelveVia.Migrate.Migration.Core;

internal sealed partial class UserSettingsImporter
{
    /// <summary>
    /// Sets one entry of a configuration object on the mailbox root (created when the mailbox has
    /// none) and records the outcome as an import result.
    /// </summary>
    private void SetUserConfigurationDictionary(IUserStatistics userStats, string key, string value, string objectName = Constants.OwaUserOptions)
    {
        // The result id joins object name and key, e.g. object "Obj" and key "k" give "Obj:k".
        var itemId = objectName + ":" + key;
        try
        {
            var configuration = exchangeService.GetOrNewRootUserConfiguration(objectName, out var exists);
            // An entry is matched on the first value of its key: an existing entry has its value
            // replaced, otherwise a new one is appended, so repeated calls for one key overwrite.
            var entry = configuration.Entries.FirstOrDefault(e => e.Key?.Values?.FirstOrDefault() == key);
            var entryValue = new UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType.String, new[] { value ?? string.Empty });
            if (entry == null)
                configuration.Entries.Add(new UserConfigurationDictionaryEntry(
                    new UserConfigurationDictionaryKey(UserConfigurationDictionaryObjectType.String, new[] { key }), entryValue));
            else
                entry.Value = entryValue;

            // The exists flag from the lookup decides between updating and creating the object.
            if (exists)
                exchangeService.UpdateUserConfiguration(configuration);
            else
                exchangeService.CreateUserConfiguration(configuration);

            ItemResult.SaveOtherImportResult(_configuration, userStats, itemId, _userId, "User setting imported: " + key, null, ItemResult.RESULT_SUCCESS);
        }
        catch (Exception ex)
        {
            // Failures are logged and recorded as a failed result, not rethrown.
            Log.Warn(ex, "User setting {0} of {1} could not be imported", key, _userId);
            ItemResult.SaveOtherImportResult(_configuration, userStats, itemId, _userId, "User setting not imported: " + key, ex, ItemResult.RESULT_FAILURE);
        }
    }
}
