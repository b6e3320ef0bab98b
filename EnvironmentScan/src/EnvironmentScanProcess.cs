/*
 * Starts a standalone environment scan process and routes each scan to a platform-specific
 * scanner. Main reads JSON arguments from the PBSArguments environment variable and loads the
 * configuration they point to. It then registers Postgre-backed repositories and scan services as
 * singletons and passes the collection and the configuration to EnvironmentScanProcessor.Run. The
 * processor's constructor initializes DIProvider from that collection and resolves its factories
 * once. ProcessEmails chooses a mail scan orchestrator from the export platform, while
 * RunEnvironmentScanner and DispatchScanner choose a storage scanner from the report type and give
 * it an HTML report writer.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.Extensions;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.ExchangeWS.Credentials;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Imap.EnvironmentScan;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using MelveVia.Migrate.Migration.Zimbra.EnvironmentScan;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using ObbeNo.Common;
using ObbeNo.Common.User;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using ScanProcess = MelveVia.Migrate.Migration.Core.EnvironmentScan;

#region Class - EnvironmentScanBootstrap

/// <summary>
/// Any exception from argument parsing, configuration loading, service registration or the scan run
/// is caught in Main and written to the "Scan" logger.
/// </summary>
internal static class EnvironmentScanBootstrap
{
    private static Logger Logger = LogManager.GetLogger("Scan");

    /// <summary>
    /// The order of steps matters here: the configuration must be loaded before it is passed to
    /// SharedDriveResolver and to Run.
    /// </summary>
    private static async Task Main(string[] args)
    {
        try
        {
            // The command-line args are not read at all, so every input has to come from this
            // environment variable. If the JSON yields null, the next line throws, and the catch
            // block below logs that exception.
            var arguments = JsonConvert.DeserializeObject<ScanProcess.ScannerProcessArguments>(Environment.GetEnvironmentVariable("PBSArguments"));

            var config = new Configuration();
            // The debug level is passed as the name of the enum member, not as its number.
            config.Load(arguments.ConfigurationPath, true, true, DebugLevel.Detail.ToString());

            config.InitStorageContext();

            // Sets the export user name of the scanned item in the global NLog context, so later
            // log entries from this process can carry it.
            NLogContext.SetUserNameGlobalContext(arguments.Options.ItemToScan.ExportUserName);

            var serviceCollection = new ServiceCollection();

            // Every registration is a singleton. The connection factory is built by this lambda,
            // and the other types are built by the container from their constructors.
            serviceCollection.AddSingleton<IConnectionFactory>(x => new ConnectionFactoryPostgre());
            serviceCollection.AddSingleton<IConfigurationRepository, ConfigurationRepositoryPostgre>();
            serviceCollection.AddSingleton<IConfigurationFileRepository, ConfigurationFileRepositoryPostgre>();
            serviceCollection.AddSingleton<IProjectRepository, ProjectRepositoryPostgre>();
            serviceCollection.AddSingleton<IEnvironmentScanRepository, EnvironmentScanRepositoryPostgre>();
            serviceCollection.AddSingleton<IRepositoryFactory, RepositoryFactoryPostgre>();
            serviceCollection.AddSingleton<IRetryExecuter, RetryExecuter>();
            serviceCollection.AddSingleton<MelveVia.Grpc.Common.Interfaces.IStorageLocationManager, MelveVia.Migrate.Migration.Core.StorageLocationManager.StorageLocationManager>();
            serviceCollection.AddSingleton<IConfigurationFilesManager, ConfigurationFilesManager>();
            serviceCollection.AddSingleton<IPlatformConnectionProvider, PlatformConnectionsProvider>();
            serviceCollection.AddSingleton<IUserInfoProvider, UserInfoProvider>();
            serviceCollection.AddSingleton<IMailScanOrchestratorFactory, MailScanOrchestratorFactory>();
            serviceCollection.AddSingleton<IHtmlFileReportWriterFactory, HtmlFileReportWriterFactory>();
            serviceCollection.AddSingleton<IDbAccessCreator, DbAccessCreator>();
            serviceCollection.AddSingleton<IOAuthTokenGenerator, OAuthTokenGenerator>();
            serviceCollection.AddSingleton<IMicrosoftTokenManagerFactory, MicrosoftTokenManagerFactory>();

            serviceCollection.AddSingleton<IMicrosoftGraphTokenProvider, MicrosoftGraphTokenProvider>();

            serviceCollection.AddSingleton<IStatisticsManager, StatisticsManager>();

            // SharedDriveResolver is registered as a ready-made instance because it needs the
            // configuration loaded above.
            serviceCollection.AddSingleton<ISharedDriveResolver>(new SharedDriveResolver(config));

            // The processor receives the unbuilt collection and initializes DIProvider from it
            // itself.
            var scannerProcess = new EnvironmentScanProcessor(serviceCollection);
            await scannerProcess.Run(arguments, config);
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so Main still completes its task normally
            // after a failure.
            Logger.Error(e);
        }
    }
}

#endregion

#region Partial class - EnvironmentScanProcessor

/// <summary>
/// Creates the mail scan orchestrator for the export platform.
/// </summary>
public sealed class MailScanOrchestratorFactory : IMailScanOrchestratorFactory
{
    private readonly IDbAccessCreator _accessCreator;

    /// <summary>
    /// A null access creator throws at once rather than failing later inside EmailStatsAggregator.
    /// </summary>
    public MailScanOrchestratorFactory(IDbAccessCreator accessCreator) 
    {
        _accessCreator = accessCreator ?? throw new ArgumentNullException(nameof(accessCreator));
    }

    /// <summary>
    /// Every branch shares one stats aggregator built for this configuration, and only the
    /// discovery service creator differs. Google, Zimbra and Imap are matched by equality before
    /// the hosted Exchange helper is checked, and Pst is checked last. For example, a Pst platform
    /// gets PstMailDiscoveryServiceCreator. Any other platform returns null, and ProcessEmails
    /// treats null as nothing to scan.
    /// </summary>
    public IMailScanOrchestrator GetOrchestrator(Configuration config)
    {
        // The aggregator is created on every call, including calls that end up returning null.
        var statsAgg = new MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email.EmailStatsAggregator(config, _accessCreator);
        var exportPlatform = config.MigrationPlatform;

        if (exportPlatform == MigrationPlatformExport.GoogleWorkspace)
        {
            return new MailScanOrchestrator(config, statsAgg, new GoogleMailDiscoveryServiceCreator());
        }
        if (exportPlatform == MigrationPlatformExport.Zimbra)
        {
            return new MailScanOrchestrator(config, statsAgg, new ZimbraMailDiscoveryServiceCreator());
        }
        if (exportPlatform == MigrationPlatformExport.Imap)
        {
            return new MailScanOrchestrator(config, statsAgg, new GenericImapMailDiscoveryServiceCreator());
        }
        if (PlatformVersionHelper.IsExportPlatformHostedExchangeAndO365And2007Plus(exportPlatform))
        {
            return new MailScanOrchestrator(config, statsAgg, new ExchangeMailDiscoveryServiceCreator());
        }
        if (exportPlatform == MigrationPlatformExport.Pst)
        {
            return new MailScanOrchestrator(config, statsAgg, new MelveVia.Migrate.Migration.Pst.EnvironmentScan.PstMailDiscoveryServiceCreator());
        }

        return null;
    }
}


/// <summary>
/// Represents a class for scanning the environment.
/// </summary>
public sealed partial class EnvironmentScanProcessor
{
    /// <summary>
    /// These fields are resolved once, in the constructor, and are shared by every scan method on
    /// this instance.
    /// </summary>
    private readonly IMailScanOrchestratorFactory _mailScanOrchestratorFactory;
    private readonly IHtmlFileReportWriterFactory _reportWriterFactory;
	private readonly IDbAccessCreator _accessCreator;
	private readonly IRepositoryFactory _repositoryFactory;

    public EnvironmentScanProcessor(IServiceCollection services)
    {
        // DIProvider.Init has to run before the Resolve calls below, because they read from the
        // provider it sets up.
        ThrowIf.Argument.IsNull(services, nameof(services));

        //we only need some services, so we build only them
        DIProvider.Init(services);

        _reportWriterFactory = DIProvider.Resolve<IHtmlFileReportWriterFactory>();
        _mailScanOrchestratorFactory = DIProvider.Resolve<IMailScanOrchestratorFactory>();
        _accessCreator = DIProvider.Resolve<IDbAccessCreator>();
        _repositoryFactory = DIProvider.Resolve<IRepositoryFactory>();
    }

    private static Logger Logger = LogManager.GetLogger("Scan");

    /// <summary>
    /// Runs the mail part of a scan for whichever export platform the configuration names.
    /// </summary>
    [SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "<Pending>")]
    public async Task ProcessEmails(EnvironmentScanProcessOptions options, Configuration cfg)
    {
        var orchestrator = _mailScanOrchestratorFactory.GetOrchestrator(cfg);
		// A null orchestrator means the platform has no mail scanner, so the method returns
		// without logging anything or starting the timer.
		if (orchestrator == null) return;

        // The stopwatch covers only the orchestrator run and not the factory call above.
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        // Run the potentially slow operation on a background thread
        await Task.Run(() => orchestrator.RunScan(options));

        stopwatch.Stop();

        // The elapsed time is logged as fractional seconds, for example 12.5, and only at Trace
        // level.
        Logger.Trace($"Mail scan task completed in {stopwatch.Elapsed.TotalSeconds} seconds");
    }

    /// <summary>
    /// The report writer is created before the switch, so it exists even when the report type is
    /// unknown and nothing runs.
    /// </summary>
    public async Task RunEnvironmentScanner(Configuration configuration, EnvironmentScanProcessOptions options)
    {
        var environmentScanner = _reportWriterFactory.CreateHtmlFileReportWriter(configuration, options.OutputFolderPath);

        //Create process
        IEnvironmentScanner process = null;
        switch (options.ReportType)
        {
            case EnvironmentScanReportType.GoogleDrive:
                process = new MelveVia.Migrate.Migration.Google.GoogleDriveEnvironmentScanner(configuration, environmentScanner, _accessCreator);
                break;
            case EnvironmentScanReportType.LocalFiles:
                process = new MelveVia.Migrate.Migration.FileSystem.FileSystemEnvironmentScanner(configuration, environmentScanner, _accessCreator);
                break;
            case EnvironmentScanReportType.Dropbox:
                process = new MelveVia.Migrate.Migration.Dropbox.EnvironmentScan.DropboxEnvironmentScanner(
					configuration, new MelveVia.Migrate.Migration.Dropbox.Services.DropboxServiceFactory(), environmentScanner, _accessCreator, _repositoryFactory);
                break;
            // OnPremiseSharepoint and Sharepoint use the same scanner. Its service factory
            // resolves the configuration for the Source direction.
            case EnvironmentScanReportType.OnPremiseSharepoint:
            case EnvironmentScanReportType.Sharepoint:
                process = new MelveVia.Migrate.Migration.SharePoint.EnvironmentScan.SharePointEnvironmentScanner(configuration,
                    new MelveVia.Migrate.Migration.SharePoint.EnvironmentScan.SharePointServiceFactory(new MelveVia.Migrate.Migration.SharePoint.Common.ConfigurationResolver(configuration, MelveVia.Migrate.Migration.Core.Enums.Direction.Source, true)), environmentScanner, _accessCreator);
                break;
            case EnvironmentScanReportType.Box:
                process = new MelveVia.Migrate.Migration.Box.BoxEnvironmentScanner(configuration, new MelveVia.Migrate.Migration.Box.BoxServiceReaderFactory(), environmentScanner, _accessCreator);
                break;
            default:
                // An unsupported report type is logged as an error, and process stays null, so no
                // scan runs.
                Logger.Error("Unknown Environment scan type: {0}", options.ReportType);
                break;
        }

        if (process != null)
        {
            // CleanUp runs only after Process completes without throwing.
            await process.Process(options);
            process.CleanUp();
        }
    }

    /// <summary>
    /// Builds a new scanner for each call and runs it against a fresh report writer. Only
    /// GoogleDrive and the two SharePoint report types are handled here.
    /// </summary>
    public async Task DispatchScanner(Configuration configuration, EnvironmentScanProcessOptions options)
    {
        var reportWriter = _reportWriterFactory.CreateHtmlFileReportWriter(configuration, options.OutputFolderPath);

        switch (options.ReportType)
        {
            case EnvironmentScanReportType.GoogleDrive:
                await new MelveVia.Migrate.Migration.Google.GoogleDriveEnvironmentScanner(configuration, reportWriter, _accessCreator).Process(options);
                break;
            case EnvironmentScanReportType.OnPremiseSharepoint:
            case EnvironmentScanReportType.Sharepoint:
                await new MelveVia.Migrate.Migration.SharePoint.EnvironmentScan.SharePointEnvironmentScanner(configuration,
                    new MelveVia.Migrate.Migration.SharePoint.EnvironmentScan.SharePointServiceFactory(new MelveVia.Migrate.Migration.SharePoint.Common.ConfigurationResolver(configuration, MelveVia.Migrate.Migration.Core.Enums.Direction.Source, true)), reportWriter, _accessCreator).Process(options);
                break;
            default:
                // Other report types are not handled by this method, so they are logged only at
                // Debug level, not as errors.
                Logger.Debug("Environment scan type not dispatched: {0}", options.ReportType);
                break;
        }
    }
}

#endregion
