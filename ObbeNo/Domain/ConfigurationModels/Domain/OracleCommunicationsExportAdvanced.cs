/*
 * Describes the source options for an Oracle Communications export in three groups, told apart by
 * their stored keys: IMAP mail settings with keys starting "Imap", contacts settings, and calendar
 * settings, the last two with keys starting "OracleCommunications". Every property here names its
 * configuration key explicitly, so property names can change without moving stored values, while
 * the localization keys are string literals that must be edited by hand. All values are nullable,
 * so an unset option is null rather than false, zero or an empty list.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (OracleCommunicationsExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class OracleCommunicationsExportAdvanced
{
    /// <summary>
    /// The property name differs from its stored key: StartTls reads and writes "ImapSSL", so any
    /// search for the stored value must use that key.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_StartTls", "Configuration.OracleCommunicationsExportAdvanced_StartTls_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapSSL")]
    public bool? StartTls { get; set; }

    /// <summary>
    /// Holds an ImapAuthentication enum value; null stands for no choice made and is distinct from
    /// every enum member.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_AuthenticationType", "Configuration.OracleCommunicationsExportAdvanced_AuthenticationType_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapAuthentication")]
    public ImapAuthentication? AuthenticationType { get; set; }

    /// <summary>
    /// TestName and TestPassword are separate nullable strings, so either one can be set without
    /// the other.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_TestName", "Configuration.OracleCommunicationsExportAdvanced_TestName_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapTestName")]
    public string? TestName { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_TestPassword", "Configuration.OracleCommunicationsExportAdvanced_TestPassword_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapTestPassword")]
    public string? TestPassword { get; set; }

    /// <summary>
    /// A list of names for which null and an empty list are distinct values: null leaves the
    /// setting absent, while an empty list is a set value.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_SpecialFolderNames", "Configuration.OracleCommunicationsExportAdvanced_SpecialFolderNames_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapSpecialFolderNames")]
    public List<string>? SpecialFolderNames { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_AutoMessageIDs", "Configuration.OracleCommunicationsExportAdvanced_AutoMessageIDs_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapAutoMessageIds")]
    public bool? AutoMessageIDs { get; set; }

    /// <summary>
    /// Stored under a key that lacks the word "Label", so a search for the property name alone will
    /// not find the stored value.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_RemoveLabelPrefix", "Configuration.OracleCommunicationsExportAdvanced_RemoveLabelPrefix_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapRemovePrefix")]
    public string? RemoveLabelPrefix { get; set; }

    /// <summary>
    /// Stored under "ImapReplacementStrings", a key not built from the property name; entries are
    /// NameValueStringPair items, and the list keeps them in the order they were set.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_ReplaceFolderStrings", "Configuration.OracleCommunicationsExportAdvanced_ReplaceFolderStrings_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapReplacementStrings")]
    public List<NameValueStringPair>? ReplaceFolderStrings { get; set; }

    /// <summary>
    /// ServerConnectTimeout and ServerReadTimeout are separate int? settings; this class fixes no
    /// unit or range, so any int, including zero or a negative number, can be held.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_ServerConnectTimeout", "Configuration.OracleCommunicationsExportAdvanced_ServerConnectTimeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapServerConnectTimeout")]
    public int? ServerConnectTimeout { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_ServerReadTimeout", "Configuration.OracleCommunicationsExportAdvanced_ServerReadTimeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapServerReadTimeout")]
    public int? ServerReadTimeout { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_IgnoreSearchDateRange", "Configuration.OracleCommunicationsExportAdvanced_IgnoreSearchDateRange_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapIgnoreSearchDateRange")]
    public bool? IgnoreSearchDateRange { get; set; }

    /// <summary>
    /// The contacts group starts here: endpoint, username, password and batch size all use keys
    /// prefixed "OracleCommunicationsContacts", apart from the IMAP test credentials above.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_ContactsRestEndpoint", "Configuration.OracleCommunicationsExportAdvanced_ContactsRestEndpoint_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsContactsRestEndpoint")]
    public string? ContactsRestEndpoint { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_ContactsUsername", "Configuration.OracleCommunicationsExportAdvanced_ContactsUsername_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsContactsUsername")]
    public string? ContactsUsername { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_ContactsPassword", "Configuration.OracleCommunicationsExportAdvanced_ContactsPassword_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsContactsPassword")]
    public string? ContactsPassword { get; set; }

    /// <summary>
    /// An int? with no range enforced in this model, so the property accepts zero or negative
    /// values.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_ContactsBatchSize", "Configuration.OracleCommunicationsExportAdvanced_ContactsBatchSize_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsContactsBatchSize")]
    public int? ContactsBatchSize { get; set; }

    /// <summary>
    /// The calendar group mirrors the contacts group with its own endpoint and credentials under
    /// "OracleCommunicationsCalendar" keys, so contacts and calendar credentials can differ.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_CalendarEndpoint", "Configuration.OracleCommunicationsExportAdvanced_CalendarEndpoint_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsCalendarEndpoint")]
    public string? CalendarEndpoint { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_CalendarUsername", "Configuration.OracleCommunicationsExportAdvanced_CalendarUsername_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsCalendarUsername")]
    public string? CalendarUsername { get; set; }

    [Localization("Configuration.OracleCommunicationsExportAdvanced_CalendarPassword", "Configuration.OracleCommunicationsExportAdvanced_CalendarPassword_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsCalendarPassword")]
    public string? CalendarPassword { get; set; }

    /// <summary>
    /// A nullable string list like SpecialFolderNames, so null and an empty exclusion list are
    /// distinct values here.
    /// </summary>
    [Localization("Configuration.OracleCommunicationsExportAdvanced_CalendarExclusions", "Configuration.OracleCommunicationsExportAdvanced_CalendarExclusions_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("OracleCommunicationsCalendarExclusions")]
    public List<string>? CalendarExclusions { get; set; }
}
