/*
 * Applies a user's signature and out-of-office settings in Exchange, each only when its
 * configuration flag is on. The constructor fills in the service, user and id fields inherited
 * from ExchangeItemExporter and resolves a migration history manager from the DI container. Both
 * methods write through SetUserConfigurationDictionary, with different constant names and
 * arguments.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using NLog;

internal sealed partial class UserSettingsImporter : ExchangeItemExporter
{
    /// <summary>
    /// Logger for class
    /// </summary>
    private static readonly Logger Log = LogManager.GetLogger("Migrate.Migration.ExchangeWS.UserConfigurationOutOIfOffice");

    private readonly IMigrationHistoryWorkerManager _migrationHistoryWorkerManager;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="config"></param>
    /// <param name="service"></param>
    /// <param name="user"></param>
    public UserSettingsImporter(Configuration config, ExchangeService service, UserConfiguration user) 
        : base(config, user.ImportName)
    {
        // These fields belong to the base exporter and are set here so the inherited dictionary
        // writes use this service and user.
        exchangeService = service;
        _user = user;
        _userId = user.ImportName;
        _migrationHistoryWorkerManager = MelveVia.Migrate.Common.DI.DIProvider.Resolve<MelveVia.Migrate.Migration.Core.IMigrationHistoryWorkerManager>();
    }
    /// <summary>
    /// ApplySignatureSettings
    /// </summary>
    /// <param name="userStats"></param>
    public void ApplySignatureSettings(IUserStatistics userStats)
    {
        if (_configuration.ExchangeWsSignatures)
        {
            // Signatures are not migrated when the export platform is OneDrive; a warning is
            // logged and nothing is written.
            if (_configuration.MigrationPlatform == MigrationPlatformExport.OneDrive)
            {
                Log.Warn("OneDrive->O365 signature migration is not supported");
                return;
            }
            
            
            SetUserConfigurationDictionary(userStats, Constants.OwaComposeSignatureNew, "%MsOID%");
        }
    }
    /// <summary>
    /// ApplyOutOfOfficeSettings
    /// </summary>
    /// <param name="userStats"></param>
    /// <param name="outOfOffice"></param>
    public void ApplyOutOfOfficeSettings(IUserStatistics userStats, string outOfOffice)
    {
        if (_configuration.ExchangeWsOutOfOffice)
        {
            // The out-of-office text is written under the root object constant, unlike the
            // signature, which uses "%MsOID%".
            SetUserConfigurationDictionary(userStats, Constants.OutOfOffice, outOfOffice, Constants.ROOT_OBJECT);
        }
    }
}
