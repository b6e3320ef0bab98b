/*
 * Drives a migration run that a remote primary migration service carries out over gRPC, while
 * keeping local per-user statistics and an optional host callback in step with it. Process
 * prepares the configuration, writes the selected users as NotStarted and asks the service to
 * start. Once the service confirms the start, a 2.5-second timer polls the local user table for
 * InProcess rows and reports each id it has not seen yet. State-change events from the subscriber
 * report finished items and remove them from the in-flight set. IsAlive polls the service state,
 * caches it and winds the timer down once the run reaches a stopped state.
 */
using Autofac;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.MigrationProcess.Interfaces;
using MelveVia.Migrate.Migration.MigrationProcess.Service;
using NLog;
using ObbeNo.Common;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.MigrationProcess.Controllers
{
    public class MultiServerController : ThreadControllerBase, IThreadController
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
        private readonly ISafeServiceCaller _safeServiceCaller;
        private readonly IEventsSubscriber _eventsSubscriber;
        private readonly IMigrationProcessRepository _migrationProcessRepository;
        private readonly IConfigurationPreprocessor _configurationPreprocessor;
        private MigrationInfo _migrationInfo;
        private readonly bool _checkUsersOnly;
        private readonly UpdateUserDelegate _callback;
        private Timer _timer;
        private MelveVia.Migrate.Common.IDbAccess _userStatsAccess;

        private bool _serviceCallFailed = false;

        /// <summary>
        /// A run counts as finished when the service reports any of these three states, including
        /// Stopping.
        /// </summary>
        private static readonly MigrationProcessState[] StoppedStates = { MigrationProcessState.Stopped, MigrationProcessState.Stopping, MigrationProcessState.Failed };

        /// <summary>
        /// When continueMigrationProcess is true, polling starts here at once without Process being
        /// called. This resumes reporting for a run that is already going on the service.
        /// </summary>
        public MultiServerController(IContainer container, Configuration configuration, bool checkUsersOnly, UpdateUserDelegate callback = null, bool continueMigrationProcess = false)
            : base(configuration, container.Resolve<MelveVia.Migrate.Migration.Core.TotalStats.ITotalStatisticsSchemaHelper>(), container.Resolve<IStatisticsManager>())
        {
            var grpcClientsFactory = container.Resolve<IGrpcClientsFactory>();
            _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
            _safeServiceCaller = container.Resolve<ISafeServiceCaller>();
            _migrationProcessRepository = container.Resolve<IMigrationProcessRepository>();
            _eventsSubscriber = container.Resolve<IEventsSubscriber>();
            _configurationPreprocessor = container.Resolve<IConfigurationPreprocessor>();
            MigrationRequestInProgress = false;

            _checkUsersOnly = checkUsersOnly;
            _callback = callback;
            if (continueMigrationProcess)
            {
                _userStatsAccess = DbAccessFactory.Create(_configuration, typeof(UserStatistics), "Users", false, true, false);
                // The first check runs after 2.5 seconds and then repeats every 2.5 seconds, on a
                // thread-pool thread.
                _timer = new Timer(_ => CheckEntriesStates(), null, 2500, 2500);
            }

            // The subscription is made in the constructor, so finished-item events are reported
            // even when Process is never called on this instance.
            _eventsSubscriber.StateChanged += _eventsSubscriber_StateChanged;

            UserInfoProvider.SetUserContext(configuration.ApplicationName);
        }

        /// <summary>
        /// Exposes the same array instance as StoppedStates, so callers outside the class share one
        /// list of finished states with IsAlive.
        /// </summary>
        public static MigrationProcessState[] StoppedStatuses => StoppedStates;

        /// <summary>
        /// Handles completion events from the service: the item is reported as finished with the
        /// service's result status. Any failure is logged here, so it does not propagate back to
        /// the subscriber.
        /// </summary>
        private void _eventsSubscriber_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Events with a null or empty item id are ignored.
            if (e != null && !string.IsNullOrEmpty(e.ItemId))
            {
                try
                {
                    ProccessUser(e.ItemId, true, e.ResultStatus);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, @"Error occured when trying to process item (Finished) with ItemId: {0}. {1}", e.ItemId, ex.Message);
                }
            }
        }

        /// <summary>
        /// Answers true while a start request is pending or while the service is unreachable. It
        /// answers false only when the service reports one of StoppedStatuses.
        /// </summary>
        public override bool IsAlive
        {
            get
            {
                try
                {
                    // While a start is pending the service may not know the run yet, so it is not
                    // queried.
                    if (MigrationRequestInProgress)
                    {
                        return true;
                    }

                    bool result = false;

                    var serviceCallResult = _safeServiceCaller.GetMigrationState(_primaryMigrationServiceClient, _configuration.ApplicationName);
                    switch (serviceCallResult.State)
                    {
                        case ServiceCallState.InProgress:
                            result = true;
                            _serviceCallFailed = false;
                            break;
                        case ServiceCallState.Success:
                            var migState = serviceCallResult.Value;
                            // The last successfully read state is kept in the base class's cache,
                            // which other code can read without another call.
                            _cachedState = migState;
                            result = MigrationRequestInProgress || !StoppedStatuses.Contains(migState);
                            if (!result)
                            {
                                if (_timer != null)
                                {
                                    // A due time of 0 with a period of -1 makes the timer fire
                                    // once right away and then stop repeating. That gives one last
                                    // poll of InProcess rows before monitoring ends.
                                    _timer.Change(0, -1);
                                }

                                // Only a Failed run gets a second call for its stop reason. If
                                // that call does not succeed, StopReason keeps its previous value.
                                if (migState == MigrationProcessState.Failed)
                                {
                                    var migrationContextResult = _safeServiceCaller.GetMigrationStateInfo(_primaryMigrationServiceClient, _configuration.ApplicationName);

                                    if (migrationContextResult.State == ServiceCallState.Success)
                                    {
                                        StopReason = migrationContextResult.Value.StopReason;
                                    }
                                }
                            }

                            _serviceCallFailed = false;
                            break;
                        // An unreachable service is treated as alive, so a transient outage does
                        // not end monitoring. The flag also pauses UpdateMigrationProcessInfo
                        // until a later poll succeeds.
                        case ServiceCallState.Failed:
                            result = true;
                            _serviceCallFailed = true;
                            break;
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, $@"Error occured when checking if integration server is alive. {ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Becomes true only after UpdateMigrationProcessInfo has completed at least once.
        /// </summary>
        public override bool HasExportUsers => _migrationInfo != null;

        /// <summary>
        /// The count comes from the latest history entry and is narrowed to int.
        /// </summary>
        public override int CurrentlyProcessingUsersCount => _migrationInfo != null ? (int)_migrationInfo.CurrentUsers : 0;

        public override TimeSpan ElapsedTime
        {
            get
            {
                // Both StartTime and the result are in UTC. For example, a start at 10:00 UTC read
                // at 10:05 UTC gives five minutes.
                if (_migrationInfo != null && _migrationInfo.StartTime != null)
                {
                    return DateTime.UtcNow - _migrationInfo.StartTime.Value.ToUniversalTime();
                }

                // Returns zero before the info is loaded or when the service gave no start time.
                return new TimeSpan();
            }
        }

        /// <summary>
        /// Null until migration info has been loaded at least once.
        /// </summary>
        public VolumeCapState VolumeState => _migrationInfo?.VolumeCapState;

        /// <summary>
        /// Returns once the start request has been sent, but only after preparation and the user
        /// insert have finished, which takes at least ten seconds because of the wait in SaveUsers.
        /// </summary>
        public override void Process(string key)
        {
            base.Process(key);

            try
            {
                // The flag is set before the slow preparation steps, so that IsAlive reports true
                // throughout them. The flag is cleared only by OnStartSuccess when it succeeds, by
                // the continuation when the start request fails, by Stop, or by the catch below.
                MigrationRequestInProgress = true;

                // Statistics from any earlier run are cleared before the user rows for this run
                // are written.
                ClearStatistics(_configuration, true);

                // The hybrid-database flag is set before preprocessing, so the preparation step
                // sees it.
                _configuration.UseHybridDb = true;
                _configurationPreprocessor.PrepareMigrationProcessDesktopVersion(_configuration, _configuration.LicenseKey, _checkUsersOnly);

                var startMigrationRequest = new StartMigrationRequest
                {
                    MigrationId = _configuration.ApplicationName
                };

                // Only configurations marked ProcessUser are kept, and their import names become
                // the user row ids.
                var usersToAdd = GetUserConfigurations().ToList().FindAll(cfg => cfg.ProcessUser).Select(x => x.ImportName).ToList();

                // The rows are written before the start request goes out, so the InProcess poll
                // later finds them already present.
                SaveUsers(usersToAdd, "NotStarted", MigrationState.NotStarted);
                // The continuation runs only after the service answers. If the task does not
                // complete, the continuation logs the error and clears the pending-start flag.
                _primaryMigrationServiceClient.Start(startMigrationRequest).ContinueWith(t =>
                {
                    // Faulted and canceled tasks both take the else branch.
                    if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                    {
                        OnStartSuccess(t.Result);
                    }
                    else
                    {
                        MigrationRequestInProgress = false;
                        _logger.Error(t.Exception, $@"Error occured when trying to start migration.");
                    }
                });
            }
            catch (Exception ex)
            {
                MigrationRequestInProgress = false;

                _logger.Error(ex, $@"Error occured when trying to start migration.");
            }
        }

        /// <summary>
        /// Reports users that the service has moved to InProcess in the shared user table.
        /// </summary>
        private void CheckEntriesStates()
        {
            try
            {
                var entries = _userStatsAccess.GetEntries("State", MigrationState.InProcess.ToString());

                foreach (var entry in entries)
                {
                    string id = entry.Id;
                    // An id is reported once while it stays in CurrentlyProcessingUsers. After its
                    // finished event removes it, a later InProcess row for that id is reported
                    // again.
                    if (!CurrentlyProcessingUsers.ContainsKey(id))
                    {
                        CurrentlyProcessingUsers.TryAdd(id, id);

                        // Items found by polling are reported as not finished with a Passed
                        // status.
                        ProccessUser(id, false, ResultStatus.Passed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed so that the timer keeps running on later ticks.
                _logger.Warn(ex, $"Error occured when checking the statuses of the users:{ex.Message}");
            }
        }

        /// <summary>
        /// Inserts one row per user name, with the given Status and State columns. It then waits
        /// ten seconds on the calling thread before notifying the callback with all of the names at
        /// once.
        /// </summary>
        private void SaveUsers(List<string> users, string status, MigrationState state)
        {
            var userStatisticAccess = DbAccessFactory.Create(_configuration, typeof(UserStatistics), false, true, false);
            userStatisticAccess.BulkInsert(users, new Dictionary<string, object> { { "Status", status }, { "State", state.ToString() } }, new UserStatistics());
            Thread.Sleep(10000);
            // The third callback argument is true here and false in ProccessUser.
            _callback?.Invoke(users, false, true, (int)ResultStatus.Passed);
        }

        /// <summary>
        /// When whenState is null every user row is updated. Otherwise only the rows whose State
        /// equals whenState are updated. For example, passing "InProcess" changes only the rows
        /// still in process.
        /// </summary>
        public void UpdateAllUserStatus(string status, MigrationState state, string whenState = null)
        {
            var da = DbAccessFactory.Create(_configuration, typeof(UserStatistics), false, true, false);
            if (whenState != null)
            {
                da.BulkUpdate(new Dictionary<string, object> { { "Status", status }, { "State", state.ToString() } }, "State", whenState);
            }
            else
            {
                da.BulkUpdate(new Dictionary<string, object> { { "Status", status }, { "State", state.ToString() } }, null, null);
            }
        }

        /// <summary>
        /// Notifies the callback with a one-item list. Only finished items are removed from the
        /// in-flight set. Exceptions are logged rather than rethrown, so neither the event handler
        /// nor the timer is interrupted.
        /// </summary>
        private void ProccessUser(string itemId, bool isFinished, ResultStatus resultStatus)
        {
            try
            {
                if (_callback != null)
                {
                    _logger.Debug(@"ProccessUser: {0}", itemId);
                    _callback(new List<string> { itemId }, isFinished, false, (int)resultStatus);
                }

                if (isFinished)
                {
                    // The removal happens even when no callback is set, so the in-flight set does
                    // not keep finished items.
                    CurrentlyProcessingUsers.TryRemove(itemId, out var _);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $@"Error occured when Proccessing user with id: {itemId} Id: {itemId} {ex.Message}");
            }
        }

        public override void Stop()
        {
            try
            {
                // The flag is cleared first so that IsAlive goes back to asking the service for
                // its state.
                MigrationRequestInProgress = false;
                _primaryMigrationServiceClient.Stop(_configuration.ApplicationName);
                // The registry flag is cleared only after the stop call returns without throwing.
                RegistryHelper.WriteMigrationInProcessFlag(string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $@"Error occured when trying to stop the migration process.  {ex.Message}");
                throw;
            }
        }

        public override void StopUser(string userId)
        {
            try
            {
                // Wait blocks until the service acknowledges the stop. A failure surfaces as an
                // AggregateException, which is logged and rethrown.
                _primaryMigrationServiceClient.StopMigrationItem(new ItemToMigrate
                {
                    Id = userId,
                    MigrationProcessId = _configuration.ApplicationName
                }).Wait();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $@"Error occured when trying to stop item with Id: {userId} Id: {userId} {ex.Message}");
                throw;
            }
        }

        public override void RestartUser(string userId, string skipId = null, bool enableTrace = false)
        {
            try
            {
                _primaryMigrationServiceClient.RestartMigrateItem(new ItemToMigrate
                {
                    Id = userId,
                    MigrationProcessId = _configuration.ApplicationName,
                    EnableTrace = enableTrace
                });
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $@"Error occured when trying to restart item with Id: {userId}; MapTo Id: {userId}, skipId={skipId}. {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Builds the info from the latest stored history entry. Start, completion and volume-cap
        /// data are added only when the extended state call succeeds. With no history entry it
        /// returns an empty MigrationInfo, even if the service answered.
        /// </summary>
        public static MigrationInfo GetMigrationInfo(IMigrationProcessRepository repository, IPrimaryMigrationServiceClient service, ISafeServiceCaller serviceCaller, string domain, string applicationId)
        {
            var info = new MigrationInfo();
            var history = repository.GetLatestHistoryEntry(applicationId);
            var migrationStateInfoResult = serviceCaller.GetMigrationStateInfoExtended(service, applicationId);

            if (history != null)
            {
                info.AverageExport = history.AverageExport;
                info.AverageImport = history.AverageImport;
                info.AverageThroughput = history.AverageThroughput;
                info.CurrentExport = history.CurrentExport;
                info.CurrentImport = history.CurrentImport;
                info.CurrentThroughput = history.CurrentThroughput;
                if (migrationStateInfoResult.State == ServiceCallState.Success)
                {
                    info.CompletedTime = migrationStateInfoResult.Value.MigrationStateInfo.CompletedTime;
                    info.StartTime = migrationStateInfoResult.Value.MigrationStateInfo.StartTime;
                    info.VolumeCapState = migrationStateInfoResult.Value.VolumeCapState;
                }
                info.CurrentUsers = history.CurrentUsers;
            }
            return info;
        }

        public void UpdateMigrationProcessInfo()
        {
            // No refresh is started while the last IsAlive poll could not reach the service.
            if (!_serviceCallFailed)
                Task.Run(() =>
                {
                    // This runs without being awaited, and _migrationInfo is replaced as a whole
                    // once it completes, so readers see either the old info or the new info.
                    try
                    {
                        _migrationInfo = GetMigrationInfo(_migrationProcessRepository, _primaryMigrationServiceClient, _safeServiceCaller, _configuration.ImportDomain, _configuration.ApplicationName);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, $@"Error occured when migration process information. {ex.Message}");
                    }
                });
        }

        private IEnumerable<UserConfiguration> GetUserConfigurations()
        {
            // In address-book mode a single public entry stands in for the whole user list.
            if (SystemAddressBook)
            {
                var systemAdressBook = new UserConfiguration(_configuration)
                {
                    ObjectType = UserType.Public,
                    ExportName = "System Address Book",
                    ImportName = "System Address Book"
                };
                return new[] { systemAdressBook };
            }

            var configurations = _configuration.ResolveUserConfigurations(_configuration.UserConfigurations, true);
            // The resolved collection is copied into a new array, so enumerating the result does
            // not depend on that collection later.
            var userConfigurations = new UserConfiguration[configurations.Count];
            configurations.CopyTo(userConfigurations);

            return userConfigurations;
        }

        /// <summary>
        /// Runs on the continuation thread after the service answers the start request.
        /// </summary>
        private void OnStartSuccess(bool result)
        {
            if (result)
            {
                MigrationRequestInProgress = false;
                // This uses the same "Users" table and 2.5-second schedule as the resume path in
                // the constructor.
                _userStatsAccess = DbAccessFactory.Create(_configuration, typeof(UserStatistics), "Users", false, true, false);
                _timer = new Timer(_ => CheckEntriesStates(), null, 2500, 2500);
            }
        }
    }
}
