using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.Windows;
#if NOT_YET_BUILT
using MelveVia.Migration.Core;
#endif
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using NLog.Extensions.Logging;
using ObbeNo.Common;
#if NOT_YET_BUILT
using ObbeNo.Common.Helpers;
using ObbeNo.EntityFramework;
using ObbeNo.Migration.DataTools;
#endif
using ObbeNo.MigrationInterface.Grpc;
using ObbeNo.MigrationService;
using ObbeNo.MigrationService.Common;
using ObbeNo.ResultsProvider;
#if NOT_YET_BUILT
using ObbeNo.ResultsProvider.Services;
using ObbeNo.SlaveMigration.DataTools;
#endif
using ObbeNo.TestConnectionService;
using ObbeNo.ToolsService;
#if NOT_YET_BUILT
using SlaveMigration.DataTools;
using ObbeNo.MigrationService.Common.Services;
#endif

public sealed class MigratorHost
{

    private static readonly Logger Logger = LogManager.GetLogger("Program");

    private static void Main(string[] args)
    {
        // Blocks the entry thread until the host finishes.
        RunHostAsync(args).GetAwaiter().GetResult();
    }

    public static async Task RunHostAsync(string[] args)
    {
        GrpcEnvironmentHelper.SetDnsResolver();

        var cancellationToken = new CancellationTokenSource();

        var builder = Host.CreateApplicationBuilder(args);
        builder.Services.AddWindowsService(options =>
        {
            options.ServiceName = "CloudMigrationService";
        });

        // DI Conatiner Aufsetzen
        ServiceRegistration.RegisterServices(builder.Configuration, builder.Services);
        // Receives the service collection after the shared registrations and before the worker,
        // cache and Build call.
        DIProvider.Init(builder.Services);

        // Default providers are removed so log output goes only through NLog.
        builder.Logging.ClearProviders();
        // The custom target is registered before the NLog configuration is read, so a target of
        // this type named in the "NLog" section can be resolved.
        LogManager.Setup().SetupExtensions(s => s.RegisterTarget<MigrationTraceTarget>("MigrationTraceTarget"));
        
        var loggingSection = builder.Configuration.GetSection("NLog");
        var nLogConfig = new NLogLoggingConfiguration(loggingSection);
        builder.Logging.AddNLog(nLogConfig);
        
        builder.Services.AddHostedService<MigrationWorker>();
            
        builder.Services.AddMemoryCache();
        
        var host = builder.Build();

        var systemInfoHelper = new SystemInfoHelper();
        
        Logger.Info("CloudMigrationService {0} ({1})", VersionHelper.GetCloudMigratorVersionName(), VersionHelper.GetInfoAppVersionString());
        Logger.Info("Operatingsystem: {0}", Environment.OSVersion.VersionString);
        Logger.Info("Computer Name {0}",  Environment.MachineName);
        Logger.Info("Systemzeit: {0}", DateTime.Now.ToString());
        Logger.Info("Systemzeitzone: {0}", systemInfoHelper.GetTimeZone());
        Logger.Info("IsDaylightSavingTimeAutomatically: {0}", systemInfoHelper.IsAdjustedForDaylightSavingTimeAutomatically());
        Logger.Info("CloudMigratorService {0} ({1}) started.", VersionHelper.GetCloudMigratorVersionName(), VersionHelper.GetInfoAppVersionString());
        
        var serviceConfig = host.Services.GetService<IOptions<ServiceConfig>>();
        // GetService returns null when options are not registered; the pattern match treats null
        // and a false flag alike, so the primary service is then skipped.
        if (serviceConfig is { Value.RunPrimaryService: true })
        {
            Logger.Info("Run PrimaryServices");
            var primaryServiceGuard = host.Services.GetService<IPrimaryServiceGuard>();
            // The guard may be absent from the container; the null-conditional call then skips
            // registration instead of throwing.
            primaryServiceGuard?.RegisterPrimaryService(false);
        }
        
        try
        {
        
            // This token is never cancelled here, so the host stops only through its own lifetime,
            // such as a service stop.
            await host.RunAsync(cancellationToken.Token);

        }
        catch (Exception e)
        {
            Logger.Error(e, "Error while start MigrationService: {0}", e.Message);
            // Console output only helps when run interactively; under the service control manager
            // nobody reads it.
            if (Environment.UserInteractive)
            {
                Console.WriteLine(e.Message);
            }
            
        }
    }
    
}
