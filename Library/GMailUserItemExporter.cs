/*
 * Exports a Gmail user's account-level settings (signature, out-of-office, IMAP, POP, forwarding,
 * delegates, nicknames) according to configuration flags. The constructor resolves the source
 * mailbox address and sets the status text from the user's import name. ExportUserItems then
 * checks each flag in a fixed order. For each enabled setting it passes ExportItem or ExportItems
 * a factory for a new internal item, a key format, a settings-service getter and a display label.
 * Signature, IMAP, POP, forwarding and nicknames are exported only when IsOnlineMigration holds;
 * out-of-office and delegates skip that check.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using NLog;

internal sealed partial class GMailUserItemExporter : BackoffRetryBase
{
    private static Logger s_logger = LogManager.GetLogger("GMailUserItemExporter");

    private readonly UserConfiguration _userConfiguration;
    private readonly GMailSettingsService _gMailSettingsService;
    private readonly GoogleAdminService _googleAdminService;

    /// <summary>
    /// Source-side address of the user, computed once in the constructor from both configurations.
    /// </summary>
    private readonly string _fullEmailAddress;

    public GMailUserItemExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        GMailSettingsService gMailSettingsService,
        GoogleAdminService googleAdminService)
        : base(configuration)
    {
        // Direction.Source picks the address on the exporting side, not the import target.
        _fullEmailAddress = GoogleAddressUtil.GetEmail(userConfiguration, configuration, MelveVia.Migrate.Migration.Core.Enums.Direction.Source);
        statusText = userConfiguration.ImportName;

        _userConfiguration = userConfiguration;
        _gMailSettingsService = gMailSettingsService;
        _googleAdminService = googleAdminService;
    }

    public void ExportUserItems(IUserStatistics userStatistics)
    {
        if (this.configuration.GoogleSignatures)
        {
            if (this.IsOnlineMigration())
            {
                // Single-setting keys carry one placeholder; the delegate and nickname keys below
                // carry two because ExportItems handles a list.
                this.ExportItem<InternalSignature>(GetSignature, userStatistics, "AccountSignature_{0}", _gMailSettingsService.GetSignature, "Account Signature");
            }
        }

        if (this.configuration.GoogleOutOfOffice)
        {
            this.ExportOutOfOfficeMessage(userStatistics, "AccountOutOfOffice_{0}", "Account Out Of Office");
        }

        if (this.configuration.GoogleImapSettings)
        {
            if (this.IsOnlineMigration())
            {
                this.ExportItem<InternalImapSettings>(GetImap, userStatistics, "ImapSettings_{0}", _gMailSettingsService.GetImap, "IMAP Settings");
            }
        }

        if (this.configuration.GooglePopSettings)
        {
            if (this.IsOnlineMigration())
            {
                // POP uses an inline lambda instead of a named factory; either way each call gets
                // a new item bound to the configuration.
                this.ExportItem<InternalPopSettings>(() => { return new InternalPopSettings(configuration); },
                    userStatistics, "PopSettings_{0}", _gMailSettingsService.GetPop, "POP Settings");   
            }
        }

        if (this.configuration.GoogleForwarding)
        {
            if (this.IsOnlineMigration())
            {
                this.ExportItem<InternalForwardingSettings>(GetForwarding, userStatistics, "AccountForwarding_{0}", _gMailSettingsService.GetForwarding, "Account Forwarding Settings");
            }
        }

        if (this.configuration.GoogleDelegates)
        {
            // Delegates are exported whatever the import platform is, unlike nicknames, which also
            // need IsOnlineMigration.
            this.ExportItems<InternalDelegateUser>(GetDelegateUser, userStatistics, "AccountDelegate_{0}_{1}", _gMailSettingsService.GetDelegates, "Account Delegates");
        }

        if (this.configuration.GoogleNicknames)
        {
            if (this.IsOnlineMigration())
            {
                this.ExportItems<InternalNickname>(() => { return new InternalNickname(configuration); }, userStatistics, "AccountNickname_{0}_{1}", _googleAdminService.GetNicknames, "Account Nicknames");
            }
        }
    }

    /// <summary>
    /// Rejects only when both times parse and the start is not before the end, so equal start and
    /// end times return false; a missing or unparseable time counts as valid.
    /// </summary>
    private bool IsValidOutOfOffice(InternalOutOfOffice outOfOffice)
    {
        if (DateTime.TryParse(outOfOffice.StartTime, out DateTime dateStart) &&
        DateTime.TryParse(outOfOffice.EndTime, out DateTime dateEnd) )
        {
            if (dateStart >= dateEnd)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns false for the six listed import platforms (IMAP, SMTP and Exchange Online targets);
    /// every other platform value counts as online.
    /// </summary>
    private bool IsOnlineMigration()
    {
        return (this.configuration.MigrationPlatformImport != MigrationPlatformImport.ExchangeOnline &&
            this.configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleGmailSMTP &&
            this.configuration.MigrationPlatformImport != MigrationPlatformImport.ImapOffice365 &&
            this.configuration.MigrationPlatformImport != MigrationPlatformImport.ImapGmail &&
            this.configuration.MigrationPlatformImport != MigrationPlatformImport.ImapCPanel &&
            this.configuration.MigrationPlatformImport != MigrationPlatformImport.CSVImapGmail);
    }

    /// <summary>
    /// Factories handed to ExportItem and ExportItems so each export starts from a new item tied to
    /// the current configuration.
    /// </summary>
    private InternalSignature GetSignature()
    {
        return new InternalSignature(configuration);
    }

    private InternalImapSettings GetImap()
    {
        return new InternalImapSettings(configuration);
    }

    private InternalForwardingSettings GetForwarding()
    {
        return new InternalForwardingSettings(configuration);
    }

    private InternalDelegateUser GetDelegateUser()
    {
        return new InternalDelegateUser(configuration);
    }
}
