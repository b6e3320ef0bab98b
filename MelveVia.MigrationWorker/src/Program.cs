/*
 * Builds service registrations from options read from the arguments, runs the migration worker and
 * exits with its result status as the process exit code.
 */
using System.Text;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.MigrationWorker.Core;
using MelveVia.Migrate.Migration.MigrationWorker.Core.Utils;
using Microsoft.Extensions.DependencyInjection;
using NLog;

public static class Program
{
    private static Logger? _logger;

    [STAThread]
    private static void Main(string[] args)
    {
        try
        {
            _logger = LogManager.GetLogger(nameof(Program));
            IServiceCollection services = DIRegistration.Build(MigrationWorkerRunner.GetWorkerOptions(args));
            // Makes legacy code-page encodings available to Encoding.GetEncoding before the worker
            // starts.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Environment.Exit((int)MigrationWorkerRunner.Start(args, services));
        }
        catch (Exception e)
        {
            _logger?.Error(e, "{Error}", e.Message);
            // Flushed before exiting so buffered log entries are written out.
            LogManager.Flush();
            Environment.Exit((int)ResultStatus.Failed);
        }
    }
}
