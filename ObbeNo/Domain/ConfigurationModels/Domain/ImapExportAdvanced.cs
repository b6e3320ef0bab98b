/*
 * Holds the advanced source options for an IMAP export batch, all in the Source section. Every
 * property names its Configuration entry through ConfigurationProperty, and each entry name starts
 * with Imap. Because of this, renaming a property here leaves its binding alone, while changing an
 * attribute string moves it.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (ImapExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class ImapExportAdvanced
{
    /// <summary>
    /// Binds to ImapSSL although the property is called StartTls. Only the attribute string links
    /// the two names.
    /// </summary>
    [Localization("Configuration.ImapExportAdvanced_StartTls", "Configuration.ImapExportAdvanced_StartTls_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapSSL")]
    public bool? StartTls { get; set; }

    /// <summary>
    /// Binds to ImapAuthentication and takes an ImapAuthentication enum value, or null when it is
    /// not set.
    /// </summary>
    [Localization("Configuration.ImapExportAdvanced_AuthenticationType", "Configuration.ImapExportAdvanced_AuthenticationType_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapAuthentication")]
    public ImapAuthentication? AuthenticationType { get; set; }

    /// <summary>
    /// TestName and TestPassword bind to ImapTestName and ImapTestPassword. TestPassword is the
    /// only property in this class marked WriteOnlySecret.
    /// </summary>
    [Localization("Configuration.ImapExportAdvanced_TestName", "Configuration.ImapExportAdvanced_TestName_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapTestName")]
    public string TestName { get; set; }

    [Localization("Configuration.ImapExportAdvanced_TestPassword", "Configuration.ImapExportAdvanced_TestPassword_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapTestPassword")]
    [WriteOnlySecret]
    public string? TestPassword { get; set; }

    [Localization("Configuration.ImapExportAdvanced_SpecialFolderNames", "Configuration.ImapExportAdvanced_SpecialFolderNames_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapSpecialFolderNames")]
    public List<string>? SpecialFolderNames { get; set; }

    /// <summary>
    /// Binds to ImapAutoMessageIds; the property spells IDs in capitals and the entry does not.
    /// </summary>
    [Localization("Configuration.ImapExportAdvanced_AutoMessageIDs", "Configuration.ImapExportAdvanced_AutoMessageIDs_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapAutoMessageIds")]
    public bool? AutoMessageIDs { get; set; }

    /// <summary>
    /// Binds to ImapRemovePrefix as a single string. ReplaceFolderStrings below instead holds a
    /// list of NameValueStringPair entries bound to ImapReplacementStrings.
    /// </summary>
    [Localization("Configuration.ImapExportAdvanced_RemoveLabelPrefix", "Configuration.ImapExportAdvanced_RemoveLabelPrefix_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapRemovePrefix")]
    public string RemoveLabelPrefix { get; set; }

    [Localization("Configuration.ImapExportAdvanced_ReplaceFolderStrings", "Configuration.ImapExportAdvanced_ReplaceFolderStrings_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapReplacementStrings")]
    public List<NameValueStringPair> ReplaceFolderStrings { get; set; }

    /// <summary>
    /// The connect and read timeouts are separate int? entries, ImapServerConnectTimeout and
    /// ImapServerReadTimeout. No unit or range is set on them here.
    /// </summary>
    [Localization("Configuration.ImapExportAdvanced_ServerConnectTimeout", "Configuration.ImapExportAdvanced_ServerConnectTimeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapServerConnectTimeout")]
    public int? ServerConnectTimeout { get; set; }

    [Localization("Configuration.ImapExportAdvanced_ServerReadTimeout", "Configuration.ImapExportAdvanced_ServerReadTimeout_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapServerReadTimeout")]
    public int? ServerReadTimeout { get; set; }

    /// <summary>
    /// Binds to ImapIgnoreSearchDateRange.
    /// </summary>
    [Localization("Configuration.ImapExportAdvanced_IgnoreSearchDateRange", "Configuration.ImapExportAdvanced_IgnoreSearchDateRange_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ImapIgnoreSearchDateRange")]
    public bool? IgnoreSearchDateRange { get; set; }
}
