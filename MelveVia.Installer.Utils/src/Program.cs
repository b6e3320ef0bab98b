/*
 * Sets up and runs an installer helper: it picks a log file name from the command line, writes
 * that name into its own JSON settings file on disk, builds a generic host with NLog as the only
 * logging provider, and registers the services as singletons. The settings file is rewritten
 * before the host loads it, because the logging section is read from that same file. It then
 * parses the arguments and passes them to the util controller. Any exception that reaches here is
 * logged and turned into exit code 1; a normal finish returns 0.
 */
using MelveVia.Installer.Utils.Interfaces;
using MelveVia.Installer.Utils.Models;
using MelveVia.Installer.Utils.Services;
using CommandLine;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using ObbeNo.DataAccess;
using System.Reflection;

namespace MelveVia.Installer.Utils
{
    /// <summary>
    /// Program.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Configuration settings file name.
        /// </summary>
        private const string CONFIGURATION_SETTINGS_FILE = "MelveVia.Installer.Utils.json";
        /// <summary>
        /// Nlog target file name variable.
        /// </summary>
        private const string NLOG_TARGET_FILE_NAME_VARIABLE = "[INSTALLER_LOG_FILE]";
        /// <summary>
        /// Application logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("Program");

        /// <summary>
        /// Program entry.
        /// </summary>
        private static async Task<int> Main(string[] args)
        {
            try
            {
                // Change log file to the correct file name
                // Does not work when the variable is utilized within the appsettings.MelveVia.ServiceController.json 
                var logPath = "Installer.Utils";
                // The switch only runs when there are at least three arguments, and it reads only
                // the second one. A value it does not list, such as "InstallServiceController",
                // keeps the default name "Installer.Utils".
                if (args.Length > 2)
                    switch (args[1])
                    {
                        case "InstallService":
                        case "UninstallService":
                            logPath = "Installer.Utils.Service";
                            break;
                        case "IISSiteSetup":
                            logPath = "Installer.Utils.Web.API";
                            break;
                        case "StatsProcessor":
                            logPath = "Installer.Utils.Stats.Processor";
                            break;
                    }
                // The settings file is looked up in the folder of the running assembly, not in the
                // current working directory.
                var appSettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), CONFIGURATION_SETTINGS_FILE);
                var appSettingsContent = File.ReadAllText(appSettingsFile);
                // Every occurrence of the placeholder is replaced, so for example
                // "[INSTALLER_LOG_FILE]" becomes "Installer.Utils.Service" in InstallService mode.
                appSettingsContent = appSettingsContent.Replace(NLOG_TARGET_FILE_NAME_VARIABLE, logPath);
                // This write must finish before AddJsonFile reads the file, so the logging
                // configuration sees the substituted name.
                File.WriteAllText(appSettingsFile, appSettingsContent);

                var builder = Host.CreateApplicationBuilder();

                // Load settings file
                builder.Configuration.AddJsonFile(appSettingsFile);
                // Clearing the default providers leaves NLog, added below, as the only log output.
                builder.Logging.ClearProviders();

                // The NLog targets and rules come from the "NLogInstallerUtils" section of the
                // same JSON file.
                var loggingConfiguration = new NLogLoggingConfiguration(builder.Configuration.GetSection("NLogInstallerUtils"));
                builder.Logging.AddNLog(loggingConfiguration);

                // Dependency injection
                builder.Services.AddSingleton<IServiceController, ServiceController>();
                builder.Services.AddSingleton<IUtilController, UtilController>();
                builder.Services.AddSingleton<IArgumentsParser, ArgumentsParser>();
                builder.Services.AddSingleton<IConfigService, ConfigService>();
                builder.Services.AddSingleton<IConnectionStringProvider, ConnectionStringProvider>();
                builder.Services.AddSingleton<ISiteController, SiteController>();

                IHost host = builder.Build();

                // The controller's constructor dependencies (service, config and site controllers)
                // are created by the container at this point.
                var engine = host.Services.GetRequiredService<IUtilController>();
                var parser = host.Services.GetRequiredService<IArgumentsParser>();
                var arguments = parser.Parse(args);
                // Run logs its own failures and rethrows them, so they also end up in the catch
                // below and give exit code 1.
                await engine.Run(arguments);
                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Intaller utils failed");
                return 1;
            }
        }
    }
}
