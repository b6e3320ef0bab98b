/*
 * Runs one install action chosen by the parsed mode, after checking that the version argument
 * matches this tool's own version; if they differ it returns quietly. The service modes remove any
 * existing service, rewrite its configuration, then create and start it, polling the service state
 * between steps. The uninstall modes only stop and delete. IIS mode prepares the app pool,
 * rewrites the API settings, strips short names, and restarts the pool and site; stats mode only
 * rewrites settings. Errors are logged and rethrown to the entry point.
 */
using MelveVia.Installer.Utils.Interfaces;
using MelveVia.Installer.Utils.Models;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Installer.Utils.Services
{
    /// <summary>
    /// Util controller.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="UtilController"/> class.
    /// </remarks>
    /// <param name="service">Service controller.</param>
    /// <param name="configService">Config service.</param>
    /// <param name="siteController">Site controller.</param>
    internal class UtilController(IServiceController service, IConfigService configService, ISiteController siteController) : IUtilController
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("UtilController");
        /// <summary>
        /// Service controller.
        /// </summary>
        private readonly IServiceController _serviceController = service ?? throw new ArgumentNullException(nameof(service));
        /// <summary>
        /// Config service.
        /// </summary>
        private readonly IConfigService _configService = configService ?? throw new ArgumentNullException(nameof(_configService));
        /// <summary>
        /// Site controller.
        /// </summary>
        private readonly ISiteController _siteController = siteController ?? throw new ArgumentNullException(nameof(siteController));
        /// <summary>
        /// Migration service executable file.
        /// </summary>
        private const string MIGRATION_SERVICE_EXECUTABLE_FILE = "MelveVia.MigrationService.exe";
        /// <summary>
        /// Service controller executable file.
        /// </summary>
        private const string SERVICE_CONTROLLER_EXECUTABLE_FILE = "MelveVia.ServiceController.exe";
        /// <summary>
        /// Timeout operation in seconds.
        /// </summary>
        private const int TIMEOUT_OPERATION_IN_SECONDS = 60;

        public async Task Run(Arguments args)
        {
            try
            {
                // new Version throws on a null or malformed string, which is logged and rethrown
                // by the catch below.
                var versionFromArgs = new Version(args.Version);
                var currentVersion = VersionHelper.GetAppVersion();
                if (currentVersion != versionFromArgs)
                {
                    _logger.Info($"Versions are different, installer utils version is {currentVersion} and wix version is {versionFromArgs}, custom action cancelled");
                    // A version mismatch is not an error; the method returns and the process exits
                    // with code 0.
                    return;
                }

                switch (args.Mode)
                {
                    case Mode.InstallService:
                    case Mode.InstallServiceController:
                        _logger.Trace($"Install service mode: {args.Mode}");
                        var serviceName = args.ServiceName;
                        // GetServiceInfo swallows its own failures, so a failed query looks like a
                        // missing service and the removal steps are skipped.
                        var serviceInfo = await _serviceController.GetServiceInfo(serviceName);
                        _logger.Trace($"Service state: ({serviceInfo.serviceState})");
                        if (serviceInfo.serviceExists)
                        {
                            // Only a Running service is stopped first; any other existing state
                            // goes straight to deletion.
                            if (serviceInfo.serviceState == ServiceState.Running)
                            {
                                _logger.Trace("Stopping service...");
                                await _serviceController.Stop(serviceName, true);
                                // The wait ends when the state is reached or the time runs out,
                                // and a timeout does not throw, so the next step runs either way.
                                await WaitForServiceState(serviceName, ServiceState.Stopped);
                                _logger.Trace("Service stopped");
                                _logger.Trace("Uninstalling service...");
                            }

                            await _serviceController.UninstallService(serviceName);
                            // Waiting for None means waiting until sc query no longer reports a
                            // recognized state, which is what happens once the service is gone.
                            await WaitForServiceState(serviceName, ServiceState.None);
                            _logger.Trace("Service uninstalled");
                        }

                        _logger.Trace("Applying service configuration changes...");
                        // Apply configuration changes
                        if (args.Mode == Mode.InstallService)
                        {
                            // The configuration file is rewritten before the service is created
                            // and started, so the new service starts with the updated settings.
                            _configService.ApplyParametersForMigrationService(args);
                            _logger.Trace("Installing service...");
                            await _serviceController.InstallService(serviceName, MIGRATION_SERVICE_EXECUTABLE_FILE);
                        }
                        else if (args.Mode == Mode.InstallServiceController)
                        {
                            _configService.ApplyParametersForServiceController(args);
                            _logger.Trace("Installing service...");
                            await _serviceController.InstallService(serviceName, SERVICE_CONTROLLER_EXECUTABLE_FILE);
                        }

                        _logger.Trace("Starting service...");
                        await _serviceController.Start(serviceName);
                        // InstallServiceController follows the same remove, configure, create and
                        // start sequence, but uses its own config method and executable.
                        await WaitForServiceState(serviceName, ServiceState.Running);
                        _logger.Trace("Service started and running");
                        break;

                    case Mode.UninstallService:
                    case Mode.UninstallServiceController:
                        _logger.Trace($"Uninstall service mode: {args.Mode}");
                        serviceName = args.ServiceName;
                        serviceInfo = await _serviceController.GetServiceInfo(serviceName);
                        _logger.Trace($"Service state: ({serviceInfo.serviceState})");
                        if (serviceInfo.serviceExists)
                        {
                            _logger.Trace("Stopping service...");
                            // Stop is always attempted here, whatever the state, and its errors
                            // are ignored because a stopped service cannot be stopped again.
                            await _serviceController.Stop(serviceName, true);
                            await WaitForServiceState(serviceName, ServiceState.Stopped);
                            _logger.Trace("Service stopped");
                            _logger.Trace("Uninstalling service...");
                            await _serviceController.UninstallService(serviceName);
                            await WaitForServiceState(serviceName, ServiceState.None);
                            _logger.Trace("Service uninstalled");
                        }

                        break;

                    case Mode.IISSiteSetup:
                        _logger.Trace("IIS configuration install mode.");
                        // The restarts run after the settings rewrite and the short-name strip, so
                        // the pool and site start again against the updated files.
                        await _siteController.SetupAppPool(args.ApplicationPoolName);
                        _configService.ApplyParametersForApi(args);
                        // Short names are stripped from the folder this tool runs from.
                        await _siteController.RemoveShortFileNames(AppContext.BaseDirectory);
                        await _siteController.RestartAppPool(args.ApplicationPoolName);
                        await _siteController.RestartSite(args.SiteName);
                        _logger.Trace("IIS configuration completed");
                        break;

                    case Mode.StatsProcessor:
                        _logger.Trace("Stats Processor configuration install mode");
                        _configService.ApplyParametersForStatsProcessor(args);
                        _logger.Trace("Stats Processor configuration completed");
                        break;

                    default:
                        // Any mode not listed above throws here; the catch logs it and rethrows.
                        throw new NotSupportedException("Unknown mode");
                }
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Something went wrong...");
                throw;
            }
        }

        /// <summary>
        /// Wait for a specific service state.
        /// </summary>
        /// <param name="serviceName">Service name.</param>
        /// <param name="serviceState">Service state.</param>
        private async Task WaitForServiceState(string serviceName, ServiceState serviceState)
        {
            // Polls every 2 seconds until a 60-second deadline, so about 30 checks at most, and
            // each check also waits for sc to finish.
            var timeoutDate = DateTime.UtcNow.AddSeconds(TIMEOUT_OPERATION_IN_SECONDS);
            _logger.Trace($"Waiting for state ({serviceState})...");
            while (timeoutDate > DateTime.UtcNow)
            {
                var serviceInfo = await _serviceController.GetServiceInfo(serviceName);
                // On timeout the loop simply ends and the caller continues without being told
                // whether the state was reached.
                if (serviceInfo.serviceState == serviceState)
                    break;

                await Task.Delay(2_000);
            }
        }
    }
}
