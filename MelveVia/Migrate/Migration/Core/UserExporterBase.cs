/*
 * Runs the export and import of one configured user, and holds the hooks that derived exporters
 * fill in with platform-specific account processing. Process drives the run. It resolves the
 * user's statistics, optionally hands status and timing to a parallel-migration controller, and
 * validates the selection. It then creates a long-lived import monitor and calls ProcessAccount or
 * ProcessAccountFailedItems once per source account. Failures are turned into a ResultStatus
 * instead of being rethrown. The finally block always records the result and timing,
 * post-processes the monitor and may send API statistics. Collaborators are resolved from
 * DIProvider, and several are resolved on first use and then cached.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.Constants;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Exceptions;
using MelveVia.Migrate.Migration.Core.FailedItems;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Base for exporters whose derived classes supply the per-account work; the instance keeps
    /// per-run state in _user and _monitor, which Process overwrites on every call.
    /// </summary>
    public abstract class UserExporterBase : IUserExporter, IDisposable
    {
        protected static Logger _logger;
        /// <summary>
        /// The user being processed; during a multi-source run it is switched to each source entry
        /// in turn and is left on the last source afterwards.
        /// </summary>
        protected UserConfiguration _user;

        /// <summary>
        /// The import monitor kept for the whole run; PostExportComplete, PostProcess, GetApiStats
        /// and Dispose all go through it and tolerate it being null.
        /// </summary>
        protected IImportMonitor _monitor;
        protected IMultipleSourceAccountStatisticsSynchronizer _multipleSourceAccountStatisticsSynchronizer;
        protected Configuration _configuration;
        /// <summary>
        /// Resolved once in the constructor, so the exporter fails at construction rather than
        /// mid-run when no statistics manager is registered.
        /// </summary>
        protected readonly IStatisticsManager _statisticsManager;
        private IFailedItemManager _failedItemManager;
        private IFailedItemsProvider _failedItemsProvider;
        private IDataDispatcher _dataDispatcher;
        private bool _disposed = false;
        private IDestinationFolderProcessorFactory _destinationFolderProcessorFactory;

        protected UserExporterBase(Configuration configuration)
        {
            _configuration = configuration;
            _statisticsManager = DIProvider.Resolve<IStatisticsManager>() ?? throw new InvalidOperationException("IStatisticsManager not registered in DI.");
        }

        /// <summary>
        /// Shared across every exporter instance in the process and filled by
        /// CheckAlreadySkippedUsers, so writes to it must take a lock on the dictionary.
        /// </summary>
        public static Dictionary<string, string> SkipsIds = new Dictionary<string, string>();

        /// <summary>
        /// Create a new instance of the import monitor with the given
        /// configuration.
        /// </summary>
        /// <param name="statistics">Statistics object.</param>
        /// <param name="isInitial">Determines whether or not this is the first import monitor.</param>
        /// <returns>An instance of ImportMonitor</returns>
        internal IImportMonitor GetImportMonitor(IUserStatistics statistics, bool isInitial) =>
            DIProvider.Resolve<IImportMonitorFactory>().GetImportMonitor(_configuration, _user,statistics, isInitial);
        /// <summary>
        /// Derived classes perform the normal export of the current _user here, updating the
        /// statistics object passed in.
        /// </summary>
        protected abstract void ProcessAccount(IUserStatistics statistics);
        /// <summary>
        /// Called instead of ProcessAccount when the configuration's migration type is
        /// RunFailedItemsOnly; derived classes without support can call
        /// ProcessFailedItemsNotSupported.
        /// </summary>
        protected abstract void ProcessAccountFailedItems(IUserStatistics statistics);
        /// <summary>
        /// Invoked after the selection check and before any monitor is created, so a derived class
        /// can abort the run by throwing and the failure is reported through Process's catch
        /// blocks.
        /// </summary>
        protected abstract void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics);
        /// <summary>
        /// These four getters resolve their service on the first call and reuse the cached instance
        /// on later calls from the same exporter.
        /// </summary>
        protected IFailedItemManager GetFailedItemManager() => _failedItemManager ?? (_failedItemManager = DIProvider.Resolve<IFailedItemManager>());
        protected IFailedItemsProvider GetFailedItemProvider() => _failedItemsProvider ?? (_failedItemsProvider = DIProvider.Resolve<IFailedItemsProvider>());
        protected IDestinationFolderProcessorFactory GetDestinationFolderProcessorFactory() => _destinationFolderProcessorFactory ?? (_destinationFolderProcessorFactory = DIProvider.Resolve<IDestinationFolderProcessorFactory>());
        protected IDataDispatcher GetDataDispatcher() => _dataDispatcher ?? (_dataDispatcher = DIProvider.Resolve<IDataDispatcher>());

        private bool IsFailedItemsOnly() => _configuration.MigrationType == MigrationType.RunFailedItemsOnly;

        /// <summary>
        /// Resolves the multi-account statistics synchronizer for the current
        /// product variant.
        /// </summary>
        internal IMultipleSourceAccountStatisticsSynchronizer GetMultipleSourceAccountStatisticsSynchronizer()
        {
            // Any failure inside the factory is logged and converted to null, and Process then
            // skips per-source statistics synchronization instead of failing the user.
            try
            {
                return DIProvider.Resolve<IMultipleSourceAccountStatisticsSynchronizerFactory>().GetSynchronizer(_configuration);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to resolve IMultipleSourceAccountStatisticsSynchronizer from the factory. Multi-account statistics synchronization will be skipped.");
                return null;
            }
        }

        /// <summary>
        /// Returns Success, Stopped or UnhandledError; exceptions from the processing steps are
        /// caught here and are not rethrown to the caller.
        /// </summary>
        public virtual ResultStatus Process(UserConfiguration user)
        {
            IUserStatistics stats = null;
            IParallelMigrationController parallelMigrationController = null;
            // _user must be assigned before CheckAlreadySkippedUsers, which reads _user.ImportName
            // to locate the skip entries.
            _user = user;
            string userName = _user.ImportName;

            if (_configuration.AutoRestartCrashedUsers)
            {
                CheckAlreadySkippedUsers();
            }

            // Stays Success unless it is replaced by the success-status call at the end of the try
            // block or by one of the catch blocks.
            var result = ResultStatus.Success;
            var startTime = DateTime.UtcNow;
            _logger.Info("Start time UTC: {startTime}", startTime.ToString(Constants.DateFormat.DATETIME_AND_TIMEZONE_FORMAT));
            try
            {
                // If this throws, stats stays null, and the status updates in the catch and
                // finally blocks are skipped through the null checks.
                stats = _statisticsManager.GetUserStatistics(_configuration, userName);
                parallelMigrationController = DIProvider.Resolve<IParallelMigrationController>();
                // When the controller reports parallel mode, every later status, start, end and
                // result update is routed to it instead of to stats.
                if (parallelMigrationController?.MigrateItemsInParallel == true)
                {
                    parallelMigrationController.Initialize(_configuration, userName);
                    stats.MigrateItemsInParallel = true;
                }

                // In a failed-items-only run in MAAS mode, the stored export start replaces the
                // current time, so the duration computed in finally covers the span since that
                // earlier start. Parsing uses the current culture and throws into the generic
                // catch if the text does not match the format.
                if (IsFailedItemsOnly() && MigrationModeResolver.IsMaasMigrationMode && !String.IsNullOrEmpty(stats.ExportStartTime))
                {
                    startTime = DateTime.ParseExact(stats.ExportStartTime, Constants.DateFormat.DATETIME_NO_FRACTIONAL_DIGITS, System.Globalization.CultureInfo.CurrentCulture);
                }
                if (parallelMigrationController?.MigrateItemsInParallel == true)
                {
                    parallelMigrationController.UpdateStartedOnUtc(startTime);
                }
                else
                {
                    stats.ExportStartTime = startTime.ToString(Constants.DateFormat.DATETIME_NO_FRACTIONAL_DIGITS);
                }

                DomainReplacer.GetDomainReplacementsTable(_configuration);
                CheckIsAnythingSelectedForExport(_user, _configuration.IsDeprovisioningMode);
                CheckProceedPlatformMigration(_user, stats);
                string importmailaddress = null;
                // The initial monitor is used only to obtain the stable id of the destination user
                // and is disposed straight away; the license verifier receives that id.
                using (var importMonitor = GetImportMonitor(stats, true))
                {
                    importmailaddress = importMonitor.GetUserStableId(_user);
                }
                DIProvider.Resolve<IServerLicenseVerifier>().UserMigrationStarting(
                    _configuration, _user.ImportName, importmailaddress, user.ExportObjectType, user.ObjectType);
                // Failed-item data is prepared before the long-lived monitor is created and before
                // any account processing starts.
                GetFailedItemProvider().ToSqlite(_configuration, _user.ImportName, stats);
                // This monitor is the one kept in _monitor; it is disposed only by Dispose, not at
                // the end of Process.
                _monitor = GetImportMonitor(stats, false);
                stats.UpdateStatus(StatisticsConstant.TEXT_PROCESSING, MigrationState.InProgress);
                stats.UpdateStatus(StatisticsConstant.TEXT_MIGRATION, MigrationState.InProgress);
                if (PlatformHelper.IsMultipleSourceMigration(_configuration, user))
                {
                    // All enabled configuration entries that share this destination, compared
                    // without case, are processed as sources in ExportName order. For example,
                    // sources "b" and "a" for the same ImportName run as "a" and then "b".
                    var orderedUsers = _configuration.UserConfigurations
                        .Where(c => string.Equals(c.ImportName, user.ImportName, StringComparison.OrdinalIgnoreCase) && c.ProcessUser)
                        .OrderBy(c => c.ExportName)
                        .ToList();
                    if (orderedUsers.Any())
                    {
                        _logger.Trace("Starting multisource import. #Sources = {0} SourceDestination:{1}.", orderedUsers.Count, user.ImportName);
                        _multipleSourceAccountStatisticsSynchronizer = GetMultipleSourceAccountStatisticsSynchronizer();
                        // Baseline handed to the synchronizer together with stats. The first
                        // source is compared with an empty UserStatistics, and the baseline moves
                        // to a clone of stats only when the synchronizer returns a result.
                        IUserStatistics statisticHandle = new UserStatistics();
                        foreach (var spUser in orderedUsers)
                        {
                            _logger.Trace("Starting export import migration of {0} => {1}.", spUser.ExportName, spUser.ImportName);
                            // Both _user and the monitor's user are switched, so the derived
                            // ProcessAccount calls work on this source while the same stats object
                            // keeps accumulating across sources.
                            _user = spUser;
                            _monitor.User = spUser;
                            // Decided from the outer destination user rather than the source
                            // entry: unified groups and Teams pass false to PreProcess, and every
                            // other object type passes true.
                            var updateParallelStatistics = user.ObjectType != UserType.UnifiedGroup && user.ObjectType != UserType.MicrosoftTeam;
                            _monitor.PreProcess(stats, updateParallelStatistics, true);
                            NLogContext.SetExportUserNameGlobalContext(spUser.ExportName);
                            stats.UserExportName = spUser.ExportName;
                            if (IsFailedItemsOnly())
                            {
                                ProcessAccountFailedItems(stats);
                            }
                            else
                            {
                                ProcessAccount(stats);
                            }
                            if (_multipleSourceAccountStatisticsSynchronizer != null)
                            {
                                var userStatistics = _multipleSourceAccountStatisticsSynchronizer.SubtractStatistics(stats, statisticHandle);
                                if (userStatistics != null)
                                {
                                    userStatistics.UserExportName = spUser.ExportName;
                                    statisticHandle = _multipleSourceAccountStatisticsSynchronizer.CloneStatistics(stats);
                                    _multipleSourceAccountStatisticsSynchronizer.Synchronize(userStatistics);
                                }
                            }
                            PostExportComplete(stats);
                            _logger.Trace("Finishing export import migration of {0} => {1}.", spUser.ExportName, spUser.ImportName);
                        }

                        // After all sources finish, the export name becomes every source name
                        // joined by " | ", for example "a | b".
                        stats.UserExportName = string.Join(" | ", orderedUsers.Select(c => c.ExportName).ToList());
                        _logger.Trace("Finishing multisource import. SourceDestination:{0}.", user.ImportName);
                    }
                    else
                    {
                        // An empty source list, such as when every matching entry has ProcessUser
                        // off, ends the user with UnhandledError through the generic catch.
                        throw new ConfigurationException("Could not start multisource import.");
                    }
                }
                else
                {
                    stats.UserExportName = _user.ExportName;
                    if (IsFailedItemsOnly())
                    {
                        ProcessAccountFailedItems(stats);
                    }
                    else
                    {
                        ProcessAccount(stats);
                    }
                    PostExportComplete(stats);
                }
                if (parallelMigrationController?.MigrateItemsInParallel == true)
                {
                    // The success status comes from whichever component owns the statistics in
                    // this mode.
                    result = parallelMigrationController.SetMigrationStatusSuccess(stats);
                }
                else
                {
                    result = UserStatistics.SetMigrationStatusSuccess(_configuration, stats);
                }
            }
            catch (LicenseException licenseException)
            {
                // LicenseException is caught before the general handler, so license failures are
                // always reported as failed and never as stopped.
                var message = StatisticsConstant.TEXT_FAILED + licenseException.Message;
                _logger.Error(licenseException, "There is no license key. Please check license.");
                if (parallelMigrationController?.MigrateItemsInParallel == true)
                {
                    parallelMigrationController?.UpdateStatus(message, MigrationState.Failed);
                }
                else
                {
                    stats?.UpdateStatus(message, MigrationState.Failed);
                }
                result = ResultStatus.UnhandledError;
            }
            catch (Exception e)
            {
                // Once Controller.Stop is set, any exception is treated as the result of a user
                // stop and is reported as Stopped rather than as a failure.
                if (Controller.Stop)
                {
                    _logger.Warn("Controller stopped by user.");
                    if (parallelMigrationController?.MigrateItemsInParallel == true)
                    {
                        parallelMigrationController?.UpdateStatus(StatisticsConstant.TEXT_STOPPED, MigrationState.Stopped);
                    }
                    else
                    {
                        stats?.UpdateStatus(StatisticsConstant.TEXT_STOPPED, MigrationState.Stopped);
                    }
                    result = ResultStatus.Stopped;
                }
                else
                {
                    string message = string.Empty;
                    // The inner exception's message is preferred, and any web response text from
                    // StringUtil is appended on a new line so it appears in the failed status.
                    if (e.InnerException != null)
                    {
                        message = e.InnerException.Message;
                    }
                    else
                    {
                        message = e.Message;
                    }
                    var res = StringUtil.GetWebExceptionResponse(e);
                    if (!String.IsNullOrEmpty(res))
                    {
                        message = message + Environment.NewLine + res;
                    }

                    _logger.Error(e, "Export of user {0} failed.", message);
                    if (parallelMigrationController?.MigrateItemsInParallel == true)
                    {
                        parallelMigrationController?.UpdateStatus(StatisticsConstant.TEXT_FAILED + message, MigrationState.Failed);
                    }
                    else
                    {
                        stats?.UpdateStatus(StatisticsConstant.TEXT_FAILED + message, MigrationState.Failed);
                    }
                    result = ResultStatus.UnhandledError;
                }
            }
            finally
            {
                // The result is written even after a failure, but only when statistics were
                // obtained.
                if (stats != null)
                {
                    if (parallelMigrationController?.MigrateItemsInParallel == true)
                    {
                        parallelMigrationController.UpdateResultStatus(result);
                    }
                    else
                    {
                        stats.ResultStatus = result;
                    }
                }
                // PostProcess runs through the monitor even when stats is null; if the run failed
                // before the monitor was created, the call does nothing.
                Migrations(stats);
                var endTime = DateTime.UtcNow;
                _logger.Info("End time UTC: {endTime}", endTime);
                // startTime may be the stored value parsed for a failed-items-only run, so the
                // duration can be longer than this single call.
                var runDuration = endTime.ToUniversalTime() - startTime.ToUniversalTime();
                _logger.Info("Run duration: {runDuration}", runDuration);
                if (stats != null)
                {
                    if (parallelMigrationController?.MigrateItemsInParallel == true)
                    {
                        parallelMigrationController.UpdateCompletedOnUtc(endTime);
                    }
                    else
                    {
                        stats.ExportEndTime = endTime.ToString(Constants.DateFormat.DATETIME_NO_FRACTIONAL_DIGITS);
                        stats.ExportDuration = DateTimeUtility.ToStringWithoutFractionalDigits(runDuration);
                    }
                }
                // Runs last, after the end time and duration have been stored in stats, so the
                // mapped statistics that are sent include them.
                PostProcessApiStats(stats);
                MemoryUtils.FlushMemory(true);
            }

            return result;
        }

        private void CheckAlreadySkippedUsers()
        {
            // When the worker was restarted with a skip id, that id is first stored with the value
            // "Failed", so it is loaded together with the stored entries below.
            if (WorkerOptions.IsRestarted && !string.IsNullOrEmpty(WorkerOptions.SkipId))
            {
                var skipItem = new InternalSkipItem(_configuration, _user.ImportName, WorkerOptions.SkipId) { Value = "Failed" };
                skipItem.Save(true);
            }
            // Every stored skip entry for this destination user is reloaded and copied into the
            // shared SkipsIds dictionary.
            foreach (var skip in DbAccessFactory.Create(_configuration, typeof(InternalSkipItem), _user.ImportName, true, false, false).GetEntries(nameof(InternalSkipItem), _user.ImportName)
                .Select(c =>
                {
                    return new InternalSkipItem(_configuration, _user.ImportName, c.Id);
                }))
            {
                skip.Load();
                // SkipsIds is static and shared by all exporters, so writes are serialized and an
                // id that is already present is overwritten.
                lock (SkipsIds)
                {
                    SkipsIds[skip.Id] = skip.Value;
                }
                _logger.Info("SkipsIds from file: {id}", skip.Id);
            }
        }

        /// <summary>
        /// For derived exporters to call from ProcessAccountFailedItems when they cannot retry
        /// failed items; the exception ends the user with UnhandledError.
        /// </summary>
        protected void ProcessFailedItemsNotSupported()
        {
            throw new ConfigurationException("Failed items retry is not supported.");
        }

        /// <summary>
        /// Checks that the user is processed and that something is selected for export, or that the export object type is one where this is not required.
        /// </summary>
        /// <param name="userConfiguration">The user configuration to check.</param>
        /// <param name="isDeprovisioningMode">Whether the migration runs in deprovisioning mode.</param>
        private static void CheckIsAnythingSelectedForExport(UserConfiguration userConfiguration, bool isDeprovisioningMode)
        {
            // Throws when the user is switched off, or when no content flag is set and the export
            // type is not a group, Team, unified group or distribution list. ProcessGoogleChat
            // counts as a selection only in deprovisioning mode. For example, a mailbox user with
            // only ProcessGoogleChat set throws outside deprovisioning mode and passes inside it.
            if (!userConfiguration.ProcessUser ||
                (!userConfiguration.ProcessCalendar &&
                !userConfiguration.ProcessContacts &&
                !userConfiguration.ProcessDocuments &&
                !userConfiguration.ProcessMail &&
                !userConfiguration.ProcessSites &&
                !userConfiguration.ProcessTasks &&
                !userConfiguration.ProcessNotes &&
                !userConfiguration.ProcessChannels &&
                !userConfiguration.ProcessChatAttachments &&
                !userConfiguration.ProcessLinksParser &&
                (!isDeprovisioningMode || !userConfiguration.ProcessGoogleChat) &&
                userConfiguration.ExportObjectType != UserType.Group &&
                userConfiguration.ExportObjectType != UserType.MicrosoftTeam &&
                userConfiguration.ExportObjectType != UserType.UnifiedGroup &&
                userConfiguration.ExportObjectType != UserType.DistributionList))
            {
                throw new CoreExportException("Nothing is selected to export.");
            }
        }

        private void Migrations(IUserStatistics c)
        {
            _monitor?.PostProcess(c);
        }

        private void PostProcessApiStats(IUserStatistics c)
        {
            // Sending needs statistics plus both the SendMigrationData and SendApiStats settings;
            // when the monitor has no API stats, nothing is sent either.
            if (c == null || !_configuration.SendMigrationData || !_configuration.SendApiStats)
            {
                return;
            }
            var stats = _monitor?.GetApiStats();
            if (stats != null)
            {
                // The cast expects the statistics to be a concrete UserStatistics instance.
                var userStats = DIProvider.Resolve<IMappingService>()?.Map<UserStatistics, MappedUserStatistics>((UserStatistics)c);
                ApiStatistics statistics = new ApiStatistics()
                {
                    DomainName = _configuration.ImportDomain,
                    LicenseKey = _configuration.LicenseKey,
                    ApiStats = stats,
                    UserStatistics = userStats,
                    ImportPlatform = _configuration.MigrationPlatformImport.ToString(),
                    ExportPlatform = _configuration.MigrationPlatform.ToString()
                };
                GetDataDispatcher().Send(statistics, Urls.Portal.PLATFORM_API_STATS, false);
            }
        }

        private void PostExportComplete(IUserStatistics c)
        {
            _monitor?.PostExportComplete(c);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed so the monitor is disposed at most once; derived classes that
        /// override this should call the base implementation.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _monitor?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
