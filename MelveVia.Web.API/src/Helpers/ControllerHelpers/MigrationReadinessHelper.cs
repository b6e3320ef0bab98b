/*
 * Runs migration readiness scans for a batch and reports on them, for callers outside the gRPC
 * service. State is read from the readiness repository and configuration provider. Starting a scan
 * merges the batch's connections into its stored configuration, inserts a Pending readiness entry
 * and asks the remote primary migration service to begin. Stopping a scan only forwards a request
 * to that service. Scan callbacks are turned into browser events carrying fresh state and per-test
 * details. Most failures are logged and rethrown as BadRequestException; conflicts and
 * service-communication errors pass through unchanged.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Models.MigrationReadiness;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.MigrationReadiness.Validators;
using ObbeNo.Domain.Notification;
using ObbeNo.Localization;
using ObbeNo.Localization.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ObbeNo.MigrationInterface;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// Provides migration readiness actions for non-gRPC callers.
    /// </summary>
    public class MigrationReadinessHelper(
        ILogger<MigrationReadinessHelper> logger,
        IMigrationReadinessRepository readinessRepository,
        IConfigurationProvider configurationProvider,
        ILocalizationProvider localizationProvider,
        IConfigurationRepository configurationRepository,
        IUserInfoProvider userInfoProvider,
        IConnectionConfigurationHelper connConfigHelper,
        IGrpcClientsFactory grpcClientsFactory,
        INotificationPublisher notificationPublisher,
        IWebEventsToBrowser webEventsToBrowser)
        : IMigrationReadinessHelper, IMigrationReadinessEventResolver
    {
        /// <summary>
        /// Each dependency is null-checked here, and a null throws ArgumentNullException naming the
        /// parameter.
        /// </summary>
        private readonly ILogger<MigrationReadinessHelper> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        private readonly IMigrationReadinessRepository _readinessRepository = readinessRepository ?? throw new ArgumentNullException(nameof(readinessRepository));
        private readonly IConfigurationProvider _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        private readonly ILocalizationProvider _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
        private readonly IConfigurationRepository _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        private readonly IUserInfoProvider _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        private readonly IConnectionConfigurationHelper _connectionConfigHelper = connConfigHelper ?? throw new ArgumentNullException(nameof(connConfigHelper));
        private readonly IGrpcClientsFactory _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
        private readonly INotificationPublisher _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
        /// <summary>
        /// Field initializers run in declaration order, so a null factory has already thrown at the
        /// check above before this line runs. The gRPC client is built once per helper instance,
        /// with the argument false, and reused for start and stop calls.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient _primaryMigrationService =
            grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
        private readonly IWebEventsToBrowser _webEventsToBrowser = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));

        /// <summary>
        /// Get current readiness state for a migration batch.
        /// </summary>
        public MigrationReadinessScanState GetState(Guid configId, bool includeTests = false)
        {
            ThrowIf.Argument.IsNull(configId);

            // Any failure while building state, including repository errors, is logged and
            // replaced by a BadRequestException with a fixed message. The original exception only
            // reaches the log.
            try
            {
                return BuildState(configId, includeTests);
            }
            catch (Exception exc)
            {
                var message = "Failed to retrieve migration readiness state.";
                _logger.LogError(exc, message);
                throw new BadRequestException(message);
            }
        }

        /// <summary>
        /// Start analysis for a migration batch.
        /// </summary>
        public void StartScan(Guid configId)
        {
            ThrowIf.Argument.IsNull(configId);
            try
            {
                // Attempt to resolve any updated connections and populate the Configuration connection 
                var state = GetState(configId);
                // These three statuses count as a scan in flight. Any other status, such as a
                // completed or failed scan, lets a new scan start.
                if (state.Status == MigrationReadinessStatus.Pending
                    || state.Status == MigrationReadinessStatus.InProgress
                    || state.Status == MigrationReadinessStatus.ResumeInProgress)
                {
                    var message = $"Another scan already running for batch #{configId}.";
                    _logger.LogWarning(message);
                    throw new ConflictException(message);
                }

                var step = _configurationRepository.GetById(configId);
                var configuration = _configurationProvider.GetConfiguration(configId, false);
                // The merge only happens when the batch row exists and both connection ids are set
                // and positive. A null id fails the `is > 0` pattern, so the merge is skipped and
                // the scan starts on the configuration as stored.
                if (step is not null
                    && step.SourceConnectionId is > 0 
                    && step.DestinationConnectionId is > 0)
                {
                    // The merged configuration is built for the current user's customer. It is
                    // then serialized back onto the batch row and saved under the current user's
                    // id before the remote scan is requested.
                    var newConfiguration = _connectionConfigHelper.MergeConnectionsToConfiguration(
                        step.SourceConnectionId.Value,
                        step.DestinationConnectionId.Value,
                        _userInfoProvider.CurrentUser.CustomerId,
                        configId);

                    // Merge migration files
                    _connectionConfigHelper.MergeConnectionFiles(step.SourceConnectionId.Value, step.DestinationConnectionId.Value, configId);

                    step.Configuration = ConfigurationUtils.SerializeConfiguration(newConfiguration, configId);
                    _configurationRepository.Update(step, _userInfoProvider.CurrentUser.UserId);
                }
                // This inserts the Pending entry and calls the remote service. The success
                // notification is only published if that call returns without throwing.
                StartReadinessScanRemote(configId);
                _notificationPublisher.PublishUserSuccessNotification(
                    "web_notification_title_readiness_scan",
                    "web_notification_message_readiness_scan_start");
            }
            catch (ConflictException)
            {
                // Rethrown as is, so the caller sees the conflict rather than the generic
                // BadRequestException below.
                throw;
            }
            catch (ServiceCommunicationException ex)
            {
                // Unavailability of the remote service is logged and passed through unwrapped, so
                // callers can tell it apart from other failures.
                _logger.LogError(ex, "Migration continue service is not available.");
                throw;
            }
            catch (Exception exc)
            {
                // Everything else is wrapped in BadRequestException. This includes a
                // BadRequestException already raised by GetState, which is re-wrapped with this
                // message.
                var message = "Failed to start migration readiness scan.";
                _logger.LogError(exc, message);
                throw new BadRequestException(message);
            }
        }

        /// <summary>
        /// Stop analysis for a migration batch.
        /// </summary>
        public void StopScan(Guid configId)
        {
            ThrowIf.Argument.IsNull(configId);
            try
            {
                // Stopping neither checks the current status nor touches the readiness entry. It
                // only forwards the request and then notifies the user.
                StopReadinessScanRemote(configId);
                _notificationPublisher.PublishUserSuccessNotification("web_notification_title_stop_readiness_scan", "web_notification_message_stop_readiness_scan");
            }
            catch (ServiceCommunicationException exc)
            {
                _logger.LogError(exc, "Migration continue service is not available.");
                throw;
            }
            catch (Exception exc)
            {
                var message = "Failed to stop migration readiness scan.";
                _logger.LogError(exc, message);
                throw new BadRequestException(message);
            }
        }

        /// <summary>
        /// Get CSV result file for a completed readiness scan.
        /// </summary>
        public FileStreamResult GetResult(Guid configId)
        {
            ThrowIf.Argument.IsNull(configId);

            var state = GetState(configId);
            // GetState is called outside any try block, so its BadRequestException reaches the
            // caller directly. An empty path or a missing file gives NotFoundException.
            if (string.IsNullOrEmpty(state.ResultsPath) || !File.Exists(state.ResultsPath))
            {
                throw new NotFoundException("Scan results file is not available yet.");
            }

            var resultPath = state.ResultsPath;
            // The path is checked again through FileInfo. If the file disappears after the check
            // above, FileNotFoundException is thrown instead of NotFoundException.
            if (!string.IsNullOrEmpty(resultPath))
            {
                var fileInfo = new FileInfo(resultPath);
                if (fileInfo.Exists)
                {
                    // The stream is opened read-only and handed to FileStreamResult, which writes
                    // it to the response and disposes it. The download name is the file's own
                    // name.
                    var stream = new FileStream(resultPath, FileMode.Open, FileAccess.Read);
                    return new FileStreamResult(stream, "text/csv") { FileDownloadName = fileInfo.Name };
                }
                throw new FileNotFoundException("The file does not exist.");
            }

            throw new FileNotFoundException("The file does not exist.");
        }

        /// <summary>
        /// Query the current process, if any analysis process is running.
        /// </summary>
        /// <returns>
        ///   <c>True</c> if any analysis process is running; otherwise <c>False</c>.
        /// </returns>
        public bool IsOtherScanRunning(Guid configId)
        {
            ThrowIf.Argument.IsNull(configId);
            try
            {
                // Repository failures are logged and surfaced as BadRequestException, like the
                // other read paths.
                return _readinessRepository.IsOtherRunning(configId);
            }
            catch (Exception exc)
            {
                var message = "Failed to check active migration readiness scans.";
                _logger.LogError(exc, message);
                throw new BadRequestException(message);
            }
        }

        /// <summary>
        /// Handle gRPC callbacks for completed analysis.
        /// </summary>
        /// <remarks>With all data added to request</remarks>
        public void CompletedScan(PublishCompleteMigrationReadinessScanRequest request)
        {
            // The callback request is used here only for its event id and batch id. The state,
            // including the detailed test list, is rebuilt from the database. If that fails,
            // GetState throws and no browser event is sent.
            _logger.LogTrace("'{EventName}' event received.", nameof(CompletedScan));
            // we need more data fetch from DB 
            var response = new MigrationReadinessEventResult()
            {
                EventId = request.Id,
                ConfigurationId = request.ConfigurationId,
                ScanState = GetState(request.ConfigurationId, true)
            };

            _webEventsToBrowser.OnMigrationReadinessComplete(response);
        }

        /// <summary>
        /// Handle gRPC callbacks for ongoing analysis.
        /// </summary>
        /// <remarks>With all data added to request</remarks>
        public void PollingScan(PublishPollingMigrationReadinessScanRequest request)
        {
            // Same flow as CompletedScan, but the rebuilt state is pushed through the polling
            // event instead of the completion event.
            _logger.LogTrace("'{EventName}' event received.", nameof(PollingScan));
            // we need more data fetch from DB 
            var response = new MigrationReadinessEventResult()
            {
                EventId = request.Id,
                ConfigurationId = request.ConfigurationId,
                ScanState = GetState(request.ConfigurationId, true)
            };

            _webEventsToBrowser.OnMigrationReadinessPolling(response);
        }

        private MigrationReadinessScanState BuildState(Guid configId, bool includeTests)
        {
            // With no readiness entry, only the batch id and the supported flag are filled in. The
            // other fields keep their defaults, so HasResults is false and ResultsPath is empty.
            var entry = _readinessRepository.Get(configId);

            if (entry == null)
            {
                var defaultState = new MigrationReadinessScanState
                {
                    ConfigurationId = configId, 
                };
                var configuration = _configurationProvider.GetConfiguration(configId, true);
                // The configuration may be missing. In that case IsScanSupported keeps its default
                // rather than being computed.
                if (configuration != null)
                {
                    defaultState.IsScanSupported = CheckIsScanSupported(configuration.MigrationPlatform, configuration.MigrationPlatformImport);
                }
                return defaultState;
            }

            var state = new MigrationReadinessScanState
            {
                Domain = entry.ImportDomain,
                ConfigurationId = configId,
                Status = entry.Status,
                HasResults = !string.IsNullOrEmpty(entry.ResultsPath),
                LastRunDate = entry.CompletedDate,
                ResultsPath = entry.ResultsPath
            };

            var config = _configurationProvider.GetConfiguration(configId, true);
            if (config is not null)
            {
                state.IsScanSupported = CheckIsScanSupported(config.MigrationPlatform, config.MigrationPlatformImport);
            }

            if (includeTests)
            {
                state.Tests = GetDetailedTests(configId);
            }

            // A successful scan is downgraded when the configuration changed after the scan
            // completed. For example, a scan completed at 10:00 with the configuration changed at
            // 10:05 reports OkButConfigurationChanged.
            if (state.Status == MigrationReadinessStatus.Ok
                && entry.ConfigurationChangedOn > entry.CompletedDate)
            {
                state.Status = MigrationReadinessStatus.OkButConfigurationChanged;
            }

            return state;
        }

        /// <summary>
        /// Progress rows are grouped by validator type in ascending key order. Each group yields a
        /// header row (IsGroupSection, with the key's string form as Id) followed by its tests in
        /// repository order. For example, rows of types 2, 1, 2 give: header 1, its test, header 2,
        /// then its two tests.
        /// </summary>
        private List<DetailTestModel> GetDetailedTests(Guid configId)
        {
            var tests = new List<DetailTestModel>();
            var details = _readinessRepository.GetProgress(configId).ToList();
            if (details != null && details.Count > 0)
            {
                var groups = details.GroupBy(x => x.ValidatorType).OrderBy(g => g.Key);
                foreach (var group in groups)
                {
                    var groupTitle = GetValidatorGroupName((ValidatorType)group.Key);
                    tests.Add(new DetailTestModel()
                    {
                        Id = group.Key.ToString(),
                        Title = groupTitle,
                        IsGroupSection = true,
                    });
                    foreach (var test in group)
                    {
                        tests.Add(new DetailTestModel()
                        {
                            Id = test.Id.ToString(),
                            Title = test.Title, Message = test.Message, Status = test.Status
                        });
                    }
                }
            }
            return tests;
        }

        /// <summary>
        /// Returns false when there is no export platform, or when the import platform is one of
        /// the seven listed below. Any other import platform, with an export set, is supported.
        /// </summary>
        private bool CheckIsScanSupported(MigrationPlatformExport export, MigrationPlatformImport import)
        {
            if (export == MigrationPlatformExport.None)
            {
                return false;
            }
            return import switch
            {
                MigrationPlatformImport.ObbeNoCore => false,
                MigrationPlatformImport.ObbeNoV2CoreImport => false,
                MigrationPlatformImport.DispatchFeed => false,
                MigrationPlatformImport.ObbeNoRESTImport => false,
                MigrationPlatformImport.ObbeNoDBCoreStaging => false,
                MigrationPlatformImport.ObbeNoLicensingV3Import => false,
                MigrationPlatformImport.ObbeNoV2stageImport => false,
                _ => true
            };
        }

        /// <summary>
        /// The group title comes from the LocalizationAttribute on the enum member. Its NameKey,
        /// prefixed with "HR_", is looked up through the localization provider.
        /// </summary>
        private string GetValidatorGroupName(ValidatorType group)
        {
            var description = typeof(ValidatorType)
                .GetField(Enum.GetName(typeof(ValidatorType), group))?
                .GetCustomAttribute<LocalizationAttribute>();

            return _localizationProvider.Get("HR_" + description?.NameKey);
        }

        /// <summary>
        /// The Pending entry is inserted before the remote call. A second StartScan made while this
        /// one runs therefore sees Pending and gets a ConflictException.
        /// </summary>
        private void StartReadinessScanRemote(Guid configId)
        {
            var entry = new MigrationReadinessEntry()
            {
                ConfigurationId = configId,
                ImportDomain = _configurationProvider.GetConfiguration(configId, true).ImportDomain,
                Status = MigrationReadinessStatus.Pending
            };
            _readinessRepository.Insert(entry);

            // Each start gets a fresh request id and carries the current user's and customer's
            // ids.
            var request = new MigrationReadinessScanRequest()
            {
                Id = Guid.NewGuid().ToString(),
                UserId = _userInfoProvider.CurrentUser.UserId,
                ConfigurationId = configId,
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            };
            try
            {
                // The asynchronous gRPC call is waited on synchronously, so the HTTP request
                // thread blocks until the service answers or throws.
                _primaryMigrationService.StartMigrationReadinessScan(request).GetAwaiter().GetResult();
            }
            catch
            {
                // The scan never started: the entry ends Failed, as a failed scan leaves it, so
                // the batch is not taken for running and can be scanned again.
                entry.Status = MigrationReadinessStatus.Failed;
                // The flag is OR-ed in, keeping any warnings already set on the entry. The
                // completion time is recorded in UTC.
                entry.Warnings |= MigrationReadinessWarning.ScanError;
                entry.IsCompleted = true;
                entry.CompletedDate = DateTime.UtcNow;
                _readinessRepository.Update(entry);
                // The original exception is rethrown, so StartScan's own catch blocks decide how
                // it reaches the caller.
                throw;
            }
        }

        private void StopReadinessScanRemote(Guid configId)
        {
            // The stop request carries only the batch and customer ids, with no request id or user
            // id.
            var request = new MigrationReadinessScanRequest()
            {
                ConfigurationId = configId,
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            };
            _primaryMigrationService.StopMigrationReadinessScan(request).GetAwaiter().GetResult();
        }
    }
}
