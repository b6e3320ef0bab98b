/*
 * Builds the scheduling view of a migration configuration, and creates or cancels scheduled
 * migrations for it. GetScheduleMigrationResponse fills a ScheduleMigrationResponse from the
 * stored configuration, the schedule row, the license, the volume cap and the failure statistics.
 * When no migration is active, it also merges connection settings, runs the required-value checks
 * and the schedule validator, and reports co-existence state. ScheduleMigration validates the
 * request for its schedule type, stores a MigrationSchedulingEntry holding a serialized model, and
 * then asks the primary migration service to schedule it. CancelScheduledMigration cancels with
 * the service, removes the customer's schedules that wait on the configuration, and removes the
 * configuration's own row. Unexpected exceptions are logged and rethrown as BadRequestException,
 * and successful changes publish a customer notification and a configuration-changed browser
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Resources_Messages;
using Microsoft.Extensions.Logging;
using ObbeNo.Common;
using ObbeNo.Common.Models;
using ObbeNo.Common.Models.VolumeCap;
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Models.OfficeCoExistence;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.CoExistence;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.License;
using ObbeNo.Domain.MigrationValidation;
using ObbeNo.Domain.MigrationValidation.Interfaces;
using ObbeNo.Domain.Models.Scheduling;
using ObbeNo.Domain.Notification;
using ObbeNo.Domain.UsersExport;
using ObbeNo.Domain.VolumeSizeValidator;
using ObbeNo.MigrationInterface;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

/// <summary>
/// Keeps no mutable state of its own apart from the injected services and one primary migration
/// service client, which is built in the constructor and shared by every call.
/// </summary>
public class ScheduleMigrationHelper : IScheduleMigrationHelper
{
    private readonly ILogger<ScheduleMigrationHelper> _logger;
    private readonly IConfigurationProvider _configurationProvider;
    private readonly IUserManager _userManager;
    private readonly IMigrationSchedulingRepository _migrationSchedulingRepository;
    private readonly IFeaturesConfiguration _featuresConfiguration;
    private readonly IGrpcClientsFactory _grpcClientsFactory;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly ILicenseManager _licenseManager;
    private readonly IProjectRepository _projectRepository;
    private readonly IVolumeCapRequester _volumeCapRequester;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
    private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
    private readonly IOfficeCoExistenceRepository _officeCoExistenceRepository;
    private readonly ILicenseValidator _licenseValidator;
    private readonly IMigrationValidatorFactory<IMigrationScheduleExtractValidator> _migrationValidatorFactory;
    private readonly INotificationPublisher _notificationPublisher;
    private readonly IWebEventsToBrowser _webEventsToBrowser;
    private readonly IStatisticMigrationRepository _statisticMigrationRepository;
    /// <summary>
    /// Built from the gRPC factory in the constructor rather than injected. It serves process-state
    /// queries, scheduling and cancelling.
    /// </summary>
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;

    public ScheduleMigrationHelper(ILogger<ScheduleMigrationHelper> logger, IConfigurationProvider configurationProvider,
        IUserManager userManager, IMigrationSchedulingRepository migrationSchedulingRepository,
        IFeaturesConfiguration featuresConfiguration, IGrpcClientsFactory grpcClientsFactory,
        IUserInfoProvider userInfoProvider, ILicenseManager licenseManager,
        IProjectRepository projectRepository, IVolumeCapRequester volumeCapRequester,
        IConfigurationRepository configurationRepository, IConnectionConfigurationHelper connectionConfigurationHelper,
        IOfficeCoExistenceUtils officeCoExistenceUtils, IOfficeCoExistenceRepository officeCoExistenceRepository,
        ILicenseValidator licenseValidator, IMigrationValidatorFactory<IMigrationScheduleExtractValidator> migrationValidatorFactory,
        INotificationPublisher notificationPublisher,
        IWebEventsToBrowser webEventsToBrowser, IStatisticMigrationRepository statisticMigrationRepository)
    {
        // Every dependency is required, and a null argument fails construction with
        // ArgumentNullException naming the parameter.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        _migrationSchedulingRepository = migrationSchedulingRepository ?? throw new ArgumentNullException(nameof(migrationSchedulingRepository));
        _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
        _officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
        _officeCoExistenceRepository = officeCoExistenceRepository ?? throw new ArgumentNullException(nameof(officeCoExistenceRepository));
        _licenseValidator = licenseValidator ?? throw new ArgumentNullException(nameof(licenseValidator));
        _migrationValidatorFactory = migrationValidatorFactory ?? throw new ArgumentNullException(nameof(migrationValidatorFactory));
        _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
        _statisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
        _webEventsToBrowser = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));
        // Relies on _grpcClientsFactory being assigned above. The false argument is passed to the
        // factory as it is.
        _primaryMigrationServiceClient = _grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
    }

    /// <summary>
    /// Returns the scheduling page model for one configuration of a project. Basic fields come from
    /// BuildScheduleMigrationResponse, and then live state is added on top: whether a migration
    /// runs, license status, volume cap, header text and the failed-users flag. When a migration is
    /// running it returns early, so ConfigurationErrors, ReadyForScheduling and CoExistence stay at
    /// their defaults.
    /// </summary>
    public async Task<ScheduleMigrationResponse> GetScheduleMigrationResponse(Guid configurationId, Guid projectId)
    {
        try
        {
            // This copy may be replaced below by the connection-merged configuration before
            // validation. BuildScheduleMigrationResponse reads its own copy.
            var configuration = _configurationProvider.GetConfiguration(configurationId, false);
            var response = BuildScheduleMigrationResponse(configurationId);
            // IsMigrationInProgress returns false when the service reports a communication
            // failure, so such a failure shows the configuration as not in progress.
            response.MigrationInProgress = await IsMigrationInProgress(configurationId);
            response.ProjectId = projectId;
            response.SourceDomain = configuration.ExportDomain;
            response.DestinationDomain = configuration.ImportDomain;

            // The validator's Status and Message become the response's license fields.
            var licenseInfo = _licenseManager.GetLicenseInfo(projectId, false);
            var licenseValidationResult = _licenseValidator.CheckLicense(configuration.ImportDomain, configuration.MigrationPlatform,
                configuration.MigrationPlatformImport, licenseInfo.Value);
            response.LicenseStatus = licenseValidationResult.Status;
            response.LicenseMessage = licenseValidationResult.Message;
            response.VolumeCap = VolumeCapProgress(response.ProjectId);
            // Must run after LicenseStatus, ItemCount and both platforms are set, because
            // GetHeaderMessage reads them from the response. The text may be replaced further down
            // when configuration errors are found.
            response.HeaderMessage = GetHeaderMessage(response);
            response.MigrateChats = configuration.GoogleExportMigrateChats;

            // Any count above zero, for example 3, sets ShowFailedUsers. Zero hides it.
            var failedUsersCount = _statisticMigrationRepository.GetFailedUsersCount(configurationId.ToString());
            response.ShowFailedUsers = failedUsersCount > 0;

            // Returning here means nothing below runs while a migration is active, including the
            // write-back of a merged configuration.
            if (response.MigrationInProgress)
                return response;

            var errors = new List<ConfigurationError>();
            var configurationEntry = _configurationRepository.GetById(configurationId);
            // Merging happens only when both connection ids are present and at least one of them
            // is positive. For example, Source 0 with Destination 5 merges, while Source 0 with
            // Destination 0, or a missing Destination, skips the merge and validates the stored
            // configuration.
            if (configurationEntry is not null && configurationEntry.DestinationConnectionId.HasValue &&
                configurationEntry.SourceConnectionId.HasValue &&
                (configurationEntry.DestinationConnectionId > 0 || configurationEntry.SourceConnectionId > 0))
            {
                var customerId = _userInfoProvider.CurrentUser.CustomerId;
                // The merged result replaces the local configuration, so the checks and the
                // co-existence lookup below use the connection values.
                configuration = _connectionConfigurationHelper.MergeConnectionsToConfiguration(
                    configurationEntry.SourceConnectionId.Value, configurationEntry.DestinationConnectionId.Value, customerId, configurationId);
                // Saves the merged configuration only when its serialized text differs. Connection
                // files are then merged using the ids carried on the merged configuration.
                UpdateConfiguration(configurationEntry, configuration);
                _connectionConfigurationHelper.MergeConnectionFiles(configuration.SourceConnectionId, configuration.DestinationConnectionId, configurationId);
            }

            // Required-value errors are collected first and the schedule validator's errors are
            // appended after them, so the list holds both kinds in that order.
            ConfigurationValidator.CheckRequiredConfigValues(configuration, false, ref errors);
            var validator = _migrationValidatorFactory.BuildValidator();
            var validationResult = await validator.ValidateMigrationScheduleExtract(new ScheduleMigrationValidationParameters { ConfigurationId = configurationId });
            AddValidationErrors(validationResult, ref errors);

            // A single error in the SettingsMigrate section (gateway id or OAuth, per
            // GetErrorSection) is left out of the response, and the header is kept. With two
            // errors, for example one SettingsMigrate and one Migrate, both are shown and the
            // header switches to the configuration-errors text.
            if (errors.Count == 1 && errors.Any(error => error.Section == ConfigurationErrorSection.SettingsMigrate))
            {
                response.ConfigurationErrors = new List<ConfigurationError>();
            }
            else
            {
                response.ConfigurationErrors = errors;
                if (errors.Count > 0)
                    response.HeaderMessage = Resource.ConfigurationErrorsMessage;
            }

            // Counts every collected error, including a lone SettingsMigrate error hidden above.
            // An already scheduled configuration is never ready.
            response.ReadyForScheduling = !response.IsScheduled && errors.Count == 0;

            // Co-existence details are filled only when the utils report it available for this
            // configuration; otherwise only Available=false is set.
            response.CoExistence = new OfficeCoExistenceSummary { Available = _officeCoExistenceUtils.CoExistenceAvailable(configuration) };
            if (response.CoExistence.Available)
            {
                // The state row is keyed by an id built from the export and import domains, so
                // configurations with the same domain pair read the same co-existence row.
                var coExistenceId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
                var coExistenceStateEntry = _officeCoExistenceRepository.GetById(coExistenceId);
                if (coExistenceStateEntry is not null)
                {
                    response.CoExistence.Status = coExistenceStateEntry.Status.ToString();
                    response.CoExistence.CompletedOn = coExistenceStateEntry.CompletedOn;
                    response.CoExistence.IsRunning = _officeCoExistenceUtils.IsCoExistenceInProgress(coExistenceStateEntry.Status);
                }
                else
                {
                    // When no stored row exists, the status is reported as Idle, with CompletedOn
                    // and IsRunning left at their defaults.
                    response.CoExistence.Status = OfficeCoExistenceStatus.Idle.ToString();
                }
            }

            return response;
        }
        catch (Exception ex)
        {
            // The original exception is only logged; callers receive a generic BadRequestException
            // message.
            _logger.LogError(ex, Resource.EncounteredExceptionErrMes);
            throw new BadRequestException(Resource.MigrationEncounteredError);
        }
    }

    /// <summary>
    /// Fills the fields that come straight from the stored configuration, the user summary and the
    /// schedule row. It reads the configuration itself, so it reflects the stored values before any
    /// connection merge done by the caller.
    /// </summary>
    private ScheduleMigrationResponse BuildScheduleMigrationResponse(Guid configurationId)
    {
        var response = new ScheduleMigrationResponse();
        var configuration = _configurationProvider.GetConfiguration(configurationId, false);
        // MigrateCount sets ItemCount and its formatted text, and later feeds GetHeaderMessage's
        // zero check.
        response.ItemCount = _userManager.GetSummaryInfo(configurationId).MigrateCount;
        response.CountMigrationItems = string.Format(Resource.CountMessage, response.ItemCount);
        response.PlatformImport = configuration.MigrationPlatformImport;
        response.PlatformImportName = configuration.MigrationPlatformImport.ToString();
        response.PlatformExport = configuration.MigrationPlatform;
        response.PlatformExportName = configuration.MigrationPlatform.ToString();
        response.ConfigurationId = configurationId;
        response.Destination = configuration.MigrationPlatformImport.GetDescription();
        response.Source = configuration.MigrationPlatform.GetDescription();
        response.EmailDateFrom = configuration.EmailFromDate;
        response.EmailDateTo = configuration.EmailToDate;
        response.AppointmentsDateFrom = configuration.AppointmentsFromDate;
        response.AppointmentsDateTo = configuration.AppointmentsToDate;
        response.DocumentsDateFrom = configuration.DocumentsFromDate;
        response.DocumentsDateTo = configuration.DocumentsToDate;
        response.ChatMessagesDateTo = configuration.ChatMessagesToDate;
        response.ChatMessagesDateFrom = configuration.ChatMessagesFromDate;

        var scheduleEntry = _migrationSchedulingRepository.Get(configurationId);

        // A stored schedule row of any type marks the configuration as scheduled.
        response.IsScheduled = scheduleEntry is not null;
        response.ShowCheckUsers = true;
        // Failed-item retry is shown only when the feature flag is on and the export platform
        // supports it.
        response.ShowFailedItems = _featuresConfiguration.FeatureFailureItemsRetryEnabled && PlatformHelper.IsFailedItemPlatformSupported(configuration.MigrationPlatform);
        if (response.IsScheduled)
        {
            // Only DateTime schedules carry a date, so dependent schedules leave ScheduledOn null.
            // Data holds the text stored by ScheduleMigration, and a null deserialization result
            // also leaves ScheduledOn null.
            if (scheduleEntry!.ScheduleType == ScheduleType.DateTime)
            {
                var scheduleByDateTimeModel = JsonSerializer.Deserialize<ScheduleByDateTimeModel>(scheduleEntry.Data);
                response.ScheduledOn = scheduleByDateTimeModel?.ScheduleOn;
            }
        }

        return response;
    }

    /// <summary>
    /// Picks the header text by checking in this order: a valid license with items on an
    /// m365-to-google migration; a valid license with zero items; an invalid license; anything
    /// else. For example, a valid license with 12 items going from m365 to another target falls
    /// through to the block text. An invalid license yields the license text whatever the item
    /// count.
    /// </summary>
    private string GetHeaderMessage(ScheduleMigrationResponse response)
    {
        var migrationAllowed = response.LicenseStatus == LicenseStatus.Valid && response.ItemCount > 0 &&
               response.PlatformExport == MigrationPlatformExport.m365 &&
               response.PlatformImport == MigrationPlatformImport.google;
               
        if (migrationAllowed)
            return Resource.IncrementalsMessage;
        if (response.LicenseStatus == LicenseStatus.Valid && response.ItemCount == 0)
            return Resource.ResultsMessage;
        if (response.LicenseStatus != LicenseStatus.Valid)
            return Resource.LicenseV2Message;
        return Resource.MigrationBlockString;
    }

    /// <summary>
    /// Creates a schedule for request.ConfigurationId. It refuses while a migration is active,
    /// validates the request for its ScheduleType and serializes the matching model, checks that
    /// the configuration exists, stores the schedule row, and only then calls the service. Conflict
    /// and bad-request exceptions pass through unchanged, service communication exceptions are
    /// logged and rethrown, and anything else becomes BadRequestException.
    /// </summary>
    public async Task ScheduleMigration(ScheduleMigrationRequest request)
    {
        try
        {
            // Waits synchronously on the service for the current process state of this
            // configuration.
            var migrationProcessState = _primaryMigrationServiceClient.GetMigrationProcessState(request.ConfigurationId.ToString()).Result;
            // An active migration blocks scheduling with a user warning followed by a
            // ConflictException.
            if (migrationProcessState.IsMigrationActive())
            {
                _notificationPublisher.PublishUserWarningNotification(Resource.Warning, Resource.SchedulingWarning);
                throw new ConflictException(Resource.SchedulingOptionsDisabled);
            }

            //We create json which will contain required information to launch scheduled migration
            var userContextData = _userInfoProvider.CurrentUser.UserContext as UserContext;
            // The as-cast yields null both when there is no context and when the context is of
            // another type, and either case stops scheduling.
            if (userContextData is null)
                throw new BadRequestException(Resource.MigrationEncounteredError);

            // A ScheduleType that matches none of the cases leaves this unchanged, and the method
            // still goes on to store the row.
            var jsonString = string.Empty;
            switch (request.ScheduleType)
            {
                case ScheduleType.DateTime:
                {
                    // A once-only schedule needs a time at least 10 minutes after UtcNow. For
                    // example, when it is 12:00 UTC, 12:05 is rejected and 12:15 is accepted.
                    // Repeating schedules skip this check, and a missing ScheduleOn becomes
                    // DateTime.MinValue, which a once-only schedule always fails.
                    if (DateTime.UtcNow.AddMinutes(10) > request.ScheduleOn.GetValueOrDefault() && request.RepeatType == ScheduleRepeatType.Once)
                    {
                        _notificationPublisher.PublishUserWarningNotification(Resource.Warning,Resource.ScheduleOnWarning);
                        throw new BadRequestException(Resource.CannotScheduleInPast);
                    }
                    // Applies to every repeat type: a time 32 days ahead is rejected and one 30
                    // days ahead passes. A missing ScheduleOn passes this check.
                    if (DateTime.UtcNow.AddDays(31) < request.ScheduleOn.GetValueOrDefault())
                    {
                        _notificationPublisher.PublishUserWarningNotification(Resource.Warning,Resource.RepeatWarning);
                        throw new BadRequestException(Resource.CannotScheduleMoreThan30Days);
                    }

                    var scheduleByDateTimeModel = new ScheduleByDateTimeModel
                    {
                        ConfigurationId = request.ConfigurationId,
                        UserContext = userContextData,
                        ScheduleOn = request.ScheduleOn.GetValueOrDefault(),
                        RepeatType = request.RepeatType ?? ScheduleRepeatType.Once
                    };
                    // The model's ToString output is stored as Data.
                    // BuildScheduleMigrationResponse and CancelScheduledMigration read it back
                    // with JsonSerializer into the same model types.
                    jsonString = scheduleByDateTimeModel.ToString();
                    break;
                }
                case ScheduleType.ScheduleAfterMigrationFinished:
                {
                    // The configuration this schedule waits on must exist. A missing
                    // CompletedConfigurationId looks up Guid.Empty.
                    var configurationEntry = _configurationRepository.GetById(request.CompletedConfigurationId.GetValueOrDefault());
                    if (configurationEntry is null)
                    {
                        _notificationPublisher.PublishUserWarningNotification(Resource.Warning,Resource.SchedulingInvalidConfiguration);
                        throw new ConflictException(Resource.ConfigurationNotFound);
                    }
                    var scheduleByConfigurationComplete = new ScheduleByConfigurationCompleteModel
                    {
                        ConfigurationId = request.ConfigurationId,
                        UserContext = userContextData,
                        CompletedConfigurationId = request.CompletedConfigurationId.GetValueOrDefault()
                    };
                    jsonString = scheduleByConfigurationComplete.ToString();
                    break;
                }
                case ScheduleType.ScheduleAfterMigrationCompletedPercent:
                {
                    var configurationEntry = _configurationRepository.GetById(request.CompletedConfigurationId.GetValueOrDefault());
                    if (configurationEntry is null)
                    {
                        _notificationPublisher.PublishUserWarningNotification(Resource.Warning,Resource.SchedulingInvalidConfiguration);
                        throw new ConflictException(Resource.ConfigurationNotFound);
                    }
                    // The percent must be from 1 to 99 inclusive, so 50 passes while 0 or 100 is
                    // refused. A null CompletedPercent matches neither pattern, passes, and is
                    // stored as 0.
                    if (request.CompletedPercent is < 1 or > 99)
                    {
                        _notificationPublisher.PublishUserWarningNotification(Resource.Warning,Resource.SchedulingInvalidConfiguration);
                        throw new ConflictException(Resource.ConfigurationNotFound);
                    }
                    var urlSchedule = new ScheduleByConfigurationCompletePercentModel
                    {
                        ConfigurationId = request.ConfigurationId,
                        UserContext = userContextData,
                        CompletedConfigurationId = request.CompletedConfigurationId.GetValueOrDefault(),
                        Percent = request.CompletedPercent.GetValueOrDefault()
                    };
                    jsonString = urlSchedule.ToString();
                    break;
                }
            }

            // Checked after the type-specific validation. Its Name fills the success notification.
            var scheduledConfigurationEntry = _configurationRepository.GetById(request.ConfigurationId);
            if (scheduledConfigurationEntry is null)
                throw new ConflictException(Resource.ConfigurationNotFound);

            // The schedule row is stored before the service call and removed again if that call
            // fails.
            _migrationSchedulingRepository.Insert(new MigrationSchedulingEntry
            {
                ConfigurationId = request.ConfigurationId,
                ScheduleType = request.ScheduleType,
                Data = jsonString.ToString()!,
            });
                
            // An exception rethrown here, after the row is deleted, still goes through the outer
            // handlers. A communication failure is logged and rethrown; other failures become
            // BadRequestException.
            try
            {
                await _primaryMigrationServiceClient.ScheduleMigration(request.ConfigurationId.ToString());
            }
            catch
            {
                _migrationSchedulingRepository.Delete(request.ConfigurationId);
                throw;
            }

            // Runs only after the service accepted the schedule. The configuration name fills both
            // the title and the body placeholders, and then the configuration-changed event goes
            // to the browser.
            _notificationPublisher.PublishCustomerInfoNotification(Resource.SchedulingSuccessful, Resource.SchedulingSuccessful, args: [scheduledConfigurationEntry.Name], argsTitle: [scheduledConfigurationEntry.Name]);
            NotifyConfigurationChanged(request.ConfigurationId);
        }
        catch (ConflictException)
        {
            // These exceptions already carry user-facing messages and are rethrown as they are,
            // skipping the generic handler below.
            throw;
        }
        catch (BadRequestException)
        {
            throw;
        }
        catch (ServiceCommunicationException ex)
        {
            _logger.LogError(ex, Resource.DeserializeJsonValueErr);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Resource.EncounteredExceptionErrMes);
            throw new BadRequestException(Resource.MigrationEncounteredError);
        }
    }

    /// <summary>
    /// Cancels one configuration's schedule and every schedule of the current customer that waits
    /// on it. The service is told to cancel only when a schedule row exists, using that row's type;
    /// dependent rows are only deleted from the repository. All failures, including a missing
    /// configuration, are logged and surfaced as BadRequestException.
    /// </summary>
    public async Task CancelScheduledMigration(Guid configurationId)
    {
        try
        {
            var migrationScheduling = _migrationSchedulingRepository.Get(configurationId);

            if (migrationScheduling is not null)
            {
                await _primaryMigrationServiceClient.CancelScheduleMigration(migrationScheduling.ScheduleType, configurationId.ToString());
            }

            // Loads all of the customer's schedules with no further filters and keeps only the
            // dependent types, since DateTime schedules reference no other configuration.
            var dependentSchedulings = _migrationSchedulingRepository
                .Get(new Guid(_userInfoProvider!.CurrentUser.CustomerId.ToString()), null, null).FindAll(s => s.ScheduleType != ScheduleType.DateTime);
            dependentSchedulings.ForEach(m =>
            {
                Guid? configurationComplete = null;
                if (m.ScheduleType == ScheduleType.ScheduleAfterMigrationFinished)
                {
                    var model = JsonSerializer.Deserialize<ScheduleByConfigurationCompleteModel>(m.Data);
                    configurationComplete = model?.CompletedConfigurationId;
                }
                else if (m.ScheduleType == ScheduleType.ScheduleAfterMigrationCompletedPercent)
                {
                    var model = JsonSerializer.Deserialize<ScheduleByConfigurationCompletePercentModel>(m.Data);
                    configurationComplete = model?.CompletedConfigurationId;
                }

                // For example, if configuration B was scheduled to start after A finishes, or
                // after A reaches some percent, cancelling A deletes B's row. Rows waiting on
                // another configuration are kept.
                if (configurationComplete.GetValueOrDefault() == configurationId)
                    _migrationSchedulingRepository.Delete(m.ConfigurationId);

            });

            // The configuration's own row is deleted after its dependents and before the
            // configuration lookup, so a missing configuration still leaves the schedules removed.
            _migrationSchedulingRepository.Delete(configurationId);
            _logger.LogInformation(Resource.CanceledMigrationScheduling,configurationId);
            var configEntry = _configurationRepository.GetById(configurationId);

            if (configEntry is null)
                throw new ConflictException(Resource.ConfigurationNotFound);      
            
            _notificationPublisher.PublishCustomerInfoNotification(Resource.CanceledMigrationSchedulingTitle, Resource.CanceledMigrationSchedulingTitle, args: [configEntry.Name], argsTitle: [configEntry.Name]);
            NotifyConfigurationChanged(configurationId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Resource.EncounteredExceptionErrMes);
            throw new BadRequestException(Resource.MigrationEncounteredError);
        }
    }

    /// <summary>
    /// Lists the customer's other configurations, grouped under their projects, as the choices for
    /// a schedule that waits on another configuration. The configuration being scheduled is taken
    /// out first, so it cannot wait on itself.
    /// </summary>
    public ProjectConfigurationForScheduledMigrationResponse GetProjectConfigurationsForScheduleMigration(Guid configurationId)
    {
        try
        {
            var projects = _projectRepository.GetProjectsByCustomerId(_userInfoProvider!.CurrentUser.CustomerId);
            var configurations = _configurationRepository.GetConfigurationsByCustomer(_userInfoProvider.CurrentUser.CustomerId).ToList();
            var response = new ProjectConfigurationForScheduledMigrationResponse();

            //Remove from configurations the actual one that's about to be scheduled
            configurations.RemoveAt(configurations.FindIndex(c => c.Id == configurationId));

            // Projects are ordered by Domain and their configurations by Name, and projects with
            // no remaining configurations are left out. For example, projects b.com with
            // configurations Z and A, and a.com with none, produce one group, b.com, listing A
            // then Z.
            projects.OrderBy(p => p.Domain).ToList().ForEach(project =>
            {
                var projectConfigurations = configurations.ToList().FindAll(c => c.ProjectId == project.Id).OrderBy(p => p.Name).ToList();

                if (projectConfigurations.Count > 0)
                {
                    response.ProjectConfigurations.Add(new ProjectConfigurationForScheduledMigration
                    {
                        Name = project.Domain,
                        Id = project.Id,
                        Configurations = projectConfigurations.Select(config => new ConfigurationForScheduledMigration
                        {
                            Name = config.Name,
                            Id = config.Id
                        }).ToList()
                    });

                }
            });

            return response;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Resource.EncounteredExceptionErrMes);
            throw new BadRequestException(Resource.MigrationEncounteredError);
        }
    }

    /// <summary>
    /// Asks the service whether the configuration's migration is active. A
    /// ServiceCommunicationException is logged and reported as not in progress, while other
    /// exceptions propagate to the caller.
    /// </summary>
    private async Task<bool> IsMigrationInProgress(Guid configurationId)
    {
        try
        {
            var migrationProcessState = await _primaryMigrationServiceClient.GetMigrationProcessState(configurationId.ToString());
            return migrationProcessState.IsMigrationActive();
        }
        catch (ServiceCommunicationException ex)
        {
            _logger.LogError(ex, Resource.VolumeCapDetailsErrorMessage);
        }

        return false;
    }

    /// <summary>
    /// Builds the volume-cap progress for the project. Without a license key it returns an empty
    /// model; with one it queries the cap state and fills the model only when a positive cap
    /// applies. Any exception is logged and the model as built so far is returned.
    /// </summary>
    private VolumeCapProgressModel VolumeCapProgress(Guid projectId)
    {
        var volumeCap = new VolumeCapProgressModel();

        try
        {
            var domain = _projectRepository.GetById(projectId)?.Domain;
            var licenseKey = _projectRepository.GetLicense(projectId)?.LicenseKey;
            if (!string.IsNullOrEmpty(licenseKey))
            {
                // A missing domain is sent as an empty string.
                var volumeCapState = _volumeCapRequester.GetVolumeState(
                    new VolumeCapRequestParameters(domain ?? string.Empty, licenseKey ?? string.Empty,
                        MelveVia.Migrate.Migration.Core.LicenseV2.LicenseType.Migrate), false);
                // An uncapped state or a zero cap leaves the model at its defaults.
                if (volumeCapState.Capped && volumeCapState.CapSize > 0)
                {
                    volumeCap.Capped = volumeCapState.Capped;
                    // IsOver compares raw sizes, so 10 GB used against a 10 GB cap counts as over.
                    // UsedPercentage is clamped, so 130 is shown as 100.
                    volumeCap.IsOver = volumeCapState.SizeDocuments >= volumeCapState.CapSize;
                    var capSize = volumeCapState.CapSize.GetFormattedBytes();
                    volumeCap.UsedPercentage = volumeCapState.UsedPercentage > 100f ? 100f : volumeCapState.UsedPercentage;
                    volumeCap.Message =
                        VolumeCapMessages.VolumeCapProgressMessage(capSize, volumeCapState.SizeDocuments.GetFormattedBytes());
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Resource.CannotGetLicenseInformation);
        }

        return volumeCap;
    }

    /// <summary>
    /// Names the merged configuration after the stored entry, serializes it, and saves only when
    /// the text changed, recording the current user as the updater. This way an unchanged
    /// configuration causes no write.
    /// </summary>
    private void UpdateConfiguration(ObbeNo.DataAccess.Models.ConfigurationEntry configurationEntry, Configuration configuration)
    {
        // The name is set before serialization so that the comparison includes it.
        configuration.ConfigurationName = configurationEntry.Name;
        var configurationString = ConfigurationUtils.SerializeConfiguration(configuration, configurationEntry.Id);
        if (configurationEntry.Configuration == configurationString)
        {
            return;
        }

        configurationEntry.Configuration = configurationString;
        _configurationRepository.Update(configurationEntry, _userInfoProvider.CurrentUser.UserId);
    }

    /// <summary>
    /// Sends only the configuration id on the browser event channel.
    /// </summary>
    private void NotifyConfigurationChanged(Guid configurationId)
    {
        var configurationInfo = new ProjectConfigurationChangedInfo()
        {
            ConfigurationId = configurationId.ToString(),
        };
        _webEventsToBrowser.OnProjectConfigurationChanged(configurationInfo);
    }

    /// <summary>
    /// Turns a failed validation result into ConfigurationError entries; a successful result adds
    /// nothing. The first entry uses the result's own error code. For codes other than
    /// IncompatibleConfiguration, one more entry is added for each item in Data, filed under the
    /// Migrate section with the message for the result's code. For example, a MigrationNotAllowed
    /// result with two Data items adds three entries.
    /// </summary>
    private void AddValidationErrors(MigrationValidationResult migrationValidationResult, ref List<ConfigurationError> errors)
    {
        if (!migrationValidationResult.IsSuccess)
        {
            errors.Add(new ConfigurationError()
            {
                Section = GetErrorSection(migrationValidationResult.ErrorCode),
                Message = GetValidationErrorMessage(migrationValidationResult)
            });

            // For every failing code other than IncompatibleConfiguration, Data is cast to
            // Dictionary<string, object>, so the validator has to supply that type there.
            if (migrationValidationResult.ErrorCode is not MigrationValidationErrorCode.IncompatibleConfiguration && ((Dictionary<string, object>)migrationValidationResult.Data).Any())
            {
                foreach (var error in (Dictionary<string, object>)migrationValidationResult.Data)
                {
                    errors.Add(new ConfigurationError()
                    {
                        Section = GetErrorSection(MigrationValidationErrorCode.IncompatibleConfiguration),
                        Message = GetValidationErrorMessage(migrationValidationResult)
                    });
                }
            }
        }
    }

    /// <summary>
    /// Maps each validation code to a resource message. IncompatibleConfiguration and
    /// NotRecommendedVersion also read details from Data. Codes not listed get the generic
    /// not-handled text.
    /// </summary>
    private string GetValidationErrorMessage(MigrationValidationResult migrationValidationResult)
    {
        //We need to be aware that in both Scheduling and Co-existence execution config validation check differs which can lead to some errors
        switch (migrationValidationResult.ErrorCode)
        {
            case MigrationValidationErrorCode.GoogleGatewayIdMissing:
                return Resource.EnterGatewayIDErrorString;
            case MigrationValidationErrorCode.GoogleGatewayIdNotValid:
                return Resource.GatewayValueIsNotValidHtmlString;
            case MigrationValidationErrorCode.ConnectionOAuthMissing:
                return Resource.EnterAuth2ErrorString;
            case MigrationValidationErrorCode.ConnectionOAuthNotValid:
                return Resource.AuthValueIsNotValidString;
            case MigrationValidationErrorCode.ExportNotAllowed:
                return Resource.ExportingNotAllowedByPlan;
            case MigrationValidationErrorCode.MigrationNotAllowed:
                return Resource.MigrationNotAllowedByPlan;
            case MigrationValidationErrorCode.IncompatibleConfiguration:
                // The TargetIncompatibilities list follows the resource prefix, joined by a comma
                // and a space. For example, two targets appear as the prefix, then "first,
                // second".
                var incompatibleConfig = ((Dictionary<string, object>)migrationValidationResult.Data)
                    .Get<List<string>>("TargetIncompatibilities");
                return Resource.IncompatiblePlatformTarget + string.Join(", ", incompatibleConfig);
            case MigrationValidationErrorCode.NotRecommendedVersion:
                // The stored Version number is put in front of a fixed English sentence.
                var version = ((Dictionary<string, object>)migrationValidationResult.Data).Get<int>("Version");
                return $"{version}: It is recommended that you upgrade to the latest version";
            default:
                return Resource.ErrorNotHandledString;
        }
    }

    /// <summary>
    /// Assigns each error code the page section where it is shown. A null code or a code not listed
    /// falls back to WarningMessage.
    /// </summary>
    private ConfigurationErrorSection GetErrorSection(MigrationValidationErrorCode? errorCode)
    {
        if (errorCode.HasValue)
        {
            switch (errorCode.Value) 
            {
                // SettingsMigrate is the only section that GetScheduleMigrationResponse hides when
                // it holds the sole error.
                case MigrationValidationErrorCode.GoogleGatewayIdMissing:
                case MigrationValidationErrorCode.GoogleGatewayIdNotValid:
                case MigrationValidationErrorCode.ConnectionOAuthMissing:
                case MigrationValidationErrorCode.ConnectionOAuthNotValid:
                    return ConfigurationErrorSection.SettingsMigrate;
                case MigrationValidationErrorCode.ExportNotAllowed:
                    return ConfigurationErrorSection.Settings;
                case MigrationValidationErrorCode.MigrationNotAllowed:
                case MigrationValidationErrorCode.IncompatibleConfiguration:
                case MigrationValidationErrorCode.NotRecommendedVersion:
                    return ConfigurationErrorSection.Migrate;
            }
        }

        return ConfigurationErrorSection.WarningMessage;
    }
}
