/*
 * Runs one migration worker. Command-line arguments are parsed into WorkerOptions, a
 * MigrationRunner built from them runs the export for the configured parallel migration type,
 * throttling notifications are refreshed, and the run's ResultStatus is returned. The overload
 * taking an IServiceCollection first initializes DIProvider and then delegates. Exceptions are
 * logged and rethrown, and RedisConnectionHelper.Shutdown runs on every exit.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core
{
    public static class MigrationWorkerRunner
    {
        private static readonly NLog.Logger Logger = LogManager.GetLogger("MigrationWorkerRunner");

        public static ResultStatus Start(string[] args, IServiceCollection serviceCollection)
        {
            try
            {
                DIProvider.Init(serviceCollection);
                return Start(args);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MigrationWorkerRunner.Start");
                throw;
            }
            finally
            {
                // Start(args) also calls Shutdown in its own finally, so on this path Shutdown is
                // reached twice and an exception is logged twice.
                RedisConnectionHelper.Shutdown();
            }
        }

        public static ResultStatus Start(string[] args)
        {
            try
            {
                WorkerOptions workerOptions = GetWorkerOptions(args);
                MigrationRunner runner = new MigrationRunner(workerOptions);
                Logger.Info("System.DateTime.Now : {0}", DateTime.Now);
                foreach (string arg in args)
                {
                    Logger.Info("Command line : " + arg);
                }
                ResultStatus result = runner.RunExport(workerOptions.ParallelMigrationType);
                Logger.Info("System.DateTime.Now : {0}", DateTime.Now);
                // This step runs only after RunExport returns normally; if the export throws, it
                // is skipped.
                runner.RefreshThrottlingNotifications();
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MigrationWorkerRunner.Start");
                throw;
            }
            finally
            {
                RedisConnectionHelper.Shutdown();
            }
        }

        public static WorkerOptions GetWorkerOptions(string[] args)
        {
            WorkerOptions workerOptions = new WorkerOptions();
            workerOptions.ParseArgs(args);
            return workerOptions;
        }
    }
}
