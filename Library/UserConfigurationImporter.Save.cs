using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;

internal sealed partial class UserConfigurationImporter
{
    /// <summary>
    /// Dictionary keys of the automatic-reply text and subject in the configuration object.
    /// </summary>
    private const string OofMessageKey = "OofMessage";
    private const string OofSubjectKey = "OofSubject";

    private void SetUserConfigurationDictionary(IUserStatistics userStats, string value, string objectName)
    {
        SetOofMessageWithSubject(userStats, value, objectName, string.Empty);
    }

    /// <summary>
    /// Writes the automatic-reply text (and its subject, when one is given) into the named
    /// configuration object on the mailbox root, creating the object when the mailbox has none,
    /// and records the outcome as an import result.
    /// </summary>
    public void SetOofMessageWithSubject(IUserStatistics userStats, string value, string objectName, string subject)
    {
        var itemId = objectName + ":" + OofMessageKey;
        try
        {
            var configuration = _exchangeService.GetOrNewRootUserConfiguration(objectName, out var exists);
            SetDictionaryEntry(configuration.Entries, OofMessageKey, value ?? string.Empty);
            if (!string.IsNullOrEmpty(subject))
            {
                SetDictionaryEntry(configuration.Entries, OofSubjectKey, subject);
            }

            if (exists)
                _exchangeService.UpdateUserConfiguration(configuration);
            else
                _exchangeService.CreateUserConfiguration(configuration);

            ItemResult.SaveOtherImportResult(Configuration, userStats, itemId, _userConfiguration.ImportName, "Automatic reply imported", null, ItemResult.RESULT_SUCCESS);
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Automatic reply of {0} could not be imported", _userConfiguration.ImportName);
            ItemResult.SaveOtherImportResult(Configuration, userStats, itemId, _userConfiguration.ImportName, "Automatic reply not imported", ex, ItemResult.RESULT_FAILURE);
        }
    }
}
