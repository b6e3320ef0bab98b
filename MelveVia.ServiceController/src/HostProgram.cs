using MelveVia.Grpc.Common.Utils;
using MelveVia.Migrate.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Entry point class for MelveVia.ServiceController.
/// </summary>
internal sealed class HostProgram
{
  private static readonly Logger logger = LogManager.GetLogger(StringResolver.GetString(1124919631));

  /// <summary>
  /// The main entry point for the application.
  /// </summary>
  public static async Task MainAsync(string[] args)
  {
    try {
      // Set custom DNS resolver
      GrpcEnvironmentHelper.SetDnsResolver();

      // Create a cancellation token source to support a Windows service stop gracefully
      var cancellation = new CancellationTokenSource();
      var builder = Host.CreateApplicationBuilder(args);
      // This only takes effect when the process runs under the service control manager; a console
      // launch runs as a normal console host.
      builder.Services.AddWindowsService(options => {
        options.ServiceName = StringResolver.GetString(1124919782);
      });
      ServiceRegistration.AddServices(builder.Configuration, builder.Services);
      // The default providers are removed so only NLog writes log output, configured from the
      // named configuration section.
      builder.Logging.ClearProviders();
      var loggingConfiguration = new NLogLoggingConfiguration(builder.Configuration.GetSection(StringResolver.GetString(1124919748)));
      builder.Logging.AddNLog(loggingConfiguration);
      builder.Services.AddHostedService<GrpcHostedService>();
      builder.Services.AddMemoryCache();
      var host = builder.Build();
      logger.Info(StringResolver.GetString(1124919759), VersionHelper.GetInfoAppVersionString());
      await host.RunAsync(cancellation.Token);
    } catch (Exception ex) {
      // Failures are logged and not rethrown, so the method still returns normally.
      logger.Error(ex, StringResolver.GetString(1124919577), ex.Message);
      // Display the error to console for non-service context execution.
      if (Environment.UserInteractive)
        Console.WriteLine(ex.Message);
    }
  }
}
