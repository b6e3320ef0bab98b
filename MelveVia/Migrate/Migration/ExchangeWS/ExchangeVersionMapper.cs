using NLog;
using MelveVia.Migrate.Common;
using IndieRequestServerVersion = Independentsoft.Exchange.RequestServerVersion;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.ExchangeWS;

/// <summary>
/// Maps configured ExchangeVersion to EWS RequestServerVersion.
/// When a platform version enum is specified (ExchangeServer export, Exchange platform import),
/// the platform's ExchangeVersion is used automatically.
/// </summary>
public static class ExchangeVersionMapper
{
    private static readonly Logger Logger = LogManager.GetLogger("ExchangeVersionMapper");

    /// <summary>
    /// Gets the EWS request server version based on the configured ExchangeVersion.
    /// When a platform version enum is specified (ExchangeServer export, Exchange platform import),
    /// the platform's ExchangeVersion is used automatically.
    /// </summary>
    public static IndieRequestServerVersion Map(Configuration configuration, Direction direction)
    {
        // The manually configured version is read per direction and is replaced below only when
        // the platform itself names an Exchange version.
        MelveVia.Migrate.Common.ExchangeVersion version = direction == Direction.Export
            ? configuration.ExchangeWsRequestVersionExport
            : configuration.ExchangeWsRequestVersion;

        // Platform version enum overrides manual version selection
        if (direction == Direction.Export && PlatformVersionHelper.IsExportPlatformExchange2007Plus(configuration.MigrationPlatform))
        {
            // Platform values that are not 2007, 2010, 2013 or 2016 fall through to Office365 in
            // the helper, so any other Exchange platform requests Exchange2016.
            version = MapFromExchangeExportPlatform(configuration.MigrationPlatform);
        }
        else if (direction == Direction.Import && PlatformVersionHelper.IsImportPlatformExchange2007Plus(configuration.MigrationPlatformImport))
        {
            version = MapFromExchangeImportPlatform(configuration.MigrationPlatformImport);
        }

        // Each major version requests its latest service pack schema; Office365 shares the
        // Exchange2016 schema. Example: Exchange2010 requests Exchange2010_SP2.
        return version switch
        {
            MelveVia.Migrate.Common.ExchangeVersion.Exchange2007 => IndieRequestServerVersion.Exchange2007_SP1,
            MelveVia.Migrate.Common.ExchangeVersion.Exchange2010 => IndieRequestServerVersion.Exchange2010_SP2,
            MelveVia.Migrate.Common.ExchangeVersion.Exchange2013 => IndieRequestServerVersion.Exchange2013_SP1,
            MelveVia.Migrate.Common.ExchangeVersion.Exchange2016 => IndieRequestServerVersion.Exchange2016,
            MelveVia.Migrate.Common.ExchangeVersion.Office365 => IndieRequestServerVersion.Exchange2016,
            _ =>
                LogFallback((Version2010_SP2: IndieRequestServerVersion.Exchange2010_SP2, version: version))
        };
    }

    /// <summary>
    /// Maps a MigrationPlatformExport value to its ExchangeVersion equivalent.
    /// </summary>
    public static MelveVia.Migrate.Common.ExchangeVersion MapFromExchangeExportPlatform(MigrationPlatformExport platform) => platform switch
    {
        MigrationPlatformExport.Exchange2007 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2007,
        MigrationPlatformExport.Exchange2010 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2010,
        MigrationPlatformExport.Exchange2013 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2013,
        MigrationPlatformExport.Exchange2016 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2016,
        _ => MelveVia.Migrate.Common.ExchangeVersion.Office365
    };

    /// <summary>
    /// Maps a MigrationPlatformImport value to its ExchangeVersion equivalent.
    /// </summary>
    public static MelveVia.Migrate.Common.ExchangeVersion MapFromExchangeImportPlatform(MigrationPlatformImport platform) => platform switch
    {
        MigrationPlatformImport.Exchange2007 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2007,
        MigrationPlatformImport.Exchange2010 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2010,
        MigrationPlatformImport.Exchange2013 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2013,
        MigrationPlatformImport.Exchange2016 => MelveVia.Migrate.Common.ExchangeVersion.Exchange2016,
        _ => MelveVia.Migrate.Common.ExchangeVersion.Office365
    };

    /// <summary>
    /// Used only by the default arm, so an unmapped version is logged as a warning instead of
    /// throwing, and the call still returns Exchange2010_SP2.
    /// </summary>
    private static IndieRequestServerVersion LogFallback((IndieRequestServerVersion Version2010_SP2, MelveVia.Migrate.Common.ExchangeVersion version) args)
    {
        Logger.Warn("Unknown ExchangeVersion '{0}', defaulting to {1}", args.version, args.Version2010_SP2);
        return args.Version2010_SP2;
    }
}
