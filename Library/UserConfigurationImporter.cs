/*
 * Writes Exchange user configuration settings for a user, such as the out-of-office message, by
 * updating string entries in a configuration dictionary. The constructor stores the Exchange
 * service, folder migrator and user configuration, and resolves a migration history manager from
 * the DI container. The public setters delegate to the dictionary-writing overloads with fixed
 * arguments. SetDictionaryEntry either updates an existing entry or adds a new one.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

internal sealed partial class UserConfigurationImporter : ImportJobBase
{
    /// <summary>
    /// Logger for class
    /// </summary>
    private static readonly Logger Log = LogManager.GetLogger("Migrate.Migration.ExchangeWS.UserConfigurationMSOID");

    private readonly ExchangeService _exchangeService;
    private readonly UserConfiguration _userConfiguration;
    private readonly ExchangeFolderMigrator _folders;
    private readonly IMigrationHistoryWorkerManager _migrationHistoryWorkerManager;

    /// <param name="configuration"></param>
    /// <param name="exchangeService"></param>
    /// <param name="folders"></param>
    /// <param name="userConfiguration"></param>
    public UserConfigurationImporter(Configuration configuration, ExchangeService exchangeService,
        ExchangeFolderMigrator folders, UserConfiguration userConfiguration) : base(configuration)
    {
        _exchangeService = exchangeService;
        _folders = folders;
        _userConfiguration = userConfiguration;
        // Resolved from the DI container when the importer is built, not passed in.
        _migrationHistoryWorkerManager = MelveVia.Migrate.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>();
    }

    public void SetOofMessage(IUserStatistics userStats, string Value)
    {
        // Delegates with the fixed "%MsOID%" argument.
        SetUserConfigurationDictionary(userStats, Value, "%MsOID%");
    }
    /// <summary>
    /// SetOofMessageWithSubject
    /// </summary>
    /// <param name="userStats"></param>
    /// <param name="Value"></param>
    /// <param name="objectName"></param>
    public void SetOofMessageWithSubject(IUserStatistics userStats, string Value, string objectName)
    {
        // Passes an empty string as the final argument of the four-argument overload.
        SetOofMessageWithSubject(userStats, Value, objectName, string.Empty);
    }

    /// <summary>
    /// Sets the value of the dictionary entry with the given key, adding the entry when it is missing
    /// </summary>
    /// <param name="entries"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    private void SetDictionaryEntry(IList<UserConfigurationDictionaryEntry> entries, string key, string value)
    {
        // Works on a snapshot array. Entries whose key has no values are skipped rather than
        // indexed, and only the first key value is compared. If several entries match, only the
        // first is updated.
        var entry = entries.ToArray().FirstOrDefault(e => e.Key.Values.Any() && e.Key.Values[0] == key);
        if (entry == null)
        {
            // A missing key is added as a new entry with a single string key and a single string
            // value.
            entry = new UserConfigurationDictionaryEntry(
                new UserConfigurationDictionaryKey(UserConfigurationDictionaryObjectType.String, new string[] { key }),
                new UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType.String, new string[] { value }));
            entries.Add(entry);
            return;
        }

        // For an existing entry only the value is replaced, so the original key object stays as it
        // was.
        entry.Value = new UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType.String, new string[] { value });
    }
}
