/*
 * Runs an environment scan for one batch at a time in this service. Start refuses while any scan
 * is running, records the first state and starts a long-running task. That task lists the items,
 * writes the configuration file once, then runs the scan program once per item and waits for each
 * to exit. Stop cancels the token and kills the current process. State, cancellation source and
 * current process are shared under one lock. Each state change replaces the state object and is
 * published as an event.
 */
using System.Diagnostics;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using Newtonsoft.Json;
using NLog;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.MasterService.EnvironmentScan;

/// <summary>
/// Scans a batch's items one after another, each in its own scan process, started the way that
/// process reads its job: the JSON of ScannerProcessArguments (the batch's configuration file and
/// the scan options for the item) in the environment variable PBSArguments. The reports go to the
/// batch's scan report folder. The state goes to the web API as it changes.
/// </summary>
public class EnvironmentScanService : IEnvironmentScanService
{
    /// <summary>
    /// The scan program reads its job from an environment variable with this name, so the two names
    /// must match.
    /// </summary>
    public const string ArgumentsVariable = "PBSArguments";

    /// <summary>
    /// The scan program, beside the service's own files.
    /// </summary>
    public static readonly string ScanProcessName = "EnvironmentScan" + (OperatingSystem.IsWindows() ? ".exe" : string.Empty);

    private static readonly Logger Logger = LogManager.GetLogger(nameof(EnvironmentScanService));

    private readonly IConfigurationRepository _configurationRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IEventsPublisher _eventsPublisher;
    /// <summary>
    /// Guards _state, _cancellation and _process, which the caller's thread and the scan task
    /// share.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Never changed in place. Each change builds a new event, which is stored and published.
    /// </summary>
    private EnvironmentScanStateChangedEvent _state;
    private CancellationTokenSource _cancellation;
    private Process _process;

    public EnvironmentScanService(IConfigurationRepository configurationRepository, IProjectRepository projectRepository,
        IMigrationItemRepository migrationItemRepository, IStorageLocationManager storageLocationManager, IEventsPublisher eventsPublisher)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
    }

    public void Start(EnvironmentScanRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var configuration = ConfigurationFileWriter.GetConfiguration(_configurationRepository, request.ConfigurationId.ToString(), out _);
        // An empty customer id in the request means the customer is looked up through the batch's
        // project.
        var customerId = request.CustomerId != Guid.Empty ? request.CustomerId : ConfigurationFileWriter.GetCustomerId(_projectRepository, configuration);

        lock (_gate)
        {
            // A scan of any batch in a running state, including Stopping, blocks a new start.
            // Complete, Error, Stopped, or no scan so far allow one.
            if (_state != null && IsRunning(_state.State))
            {
                throw new InvalidOperationException($"The scan of migration {_state.ConfigurationId} is still running.");
            }

            // Replaces the previous run's source. The token is taken from it after the lock is
            // released.
            _cancellation = new CancellationTokenSource();
            SetState(new EnvironmentScanStateChangedEvent
            {
                ConfigurationId = configuration.Id,
                ProjectId = configuration.ProjectId,
                SourceConnectionId = configuration.SourceConnectionId,
                DomainScanEnvironment = configuration.DomainScanEnvironment,
                State = EnvironmentScannerStatus.FetchingItemsToScan
            });
        }

        var token = _cancellation.Token;
        // LongRunning because the task blocks in WaitForExit for each item's process.
        _ = Task.Factory.StartNew(() => Run(request, configuration, customerId, token), TaskCreationOptions.LongRunning);
    }

    public void Stop(Guid configurationId)
    {
        lock (_gate)
        {
            // Does nothing for another batch's id or for a scan that has already ended.
            if (_state == null || _state.ConfigurationId != configurationId || !IsRunning(_state.State))
            {
                return;
            }

            // Stopping is stored first. The final Stopped state is written by Run once its loop
            // ends.
            SetState(_state, EnvironmentScannerStatus.Stopping);
            _cancellation?.Cancel();
            try
            {
                // The process may exit between the check and Kill, so a failure to kill is only
                // logged.
                if (_process is { HasExited: false })
                {
                    // Kills the whole process tree, including any children of the scan program.
                    _process.Kill(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to end the scan process");
            }
        }
    }

    public EnvironmentMigrationScanStatusModel GetStatus()
    {
        lock (_gate)
        {
            // Before any scan, both the id and the status are null.
            return new EnvironmentMigrationScanStatusModel { ConfigurationId = _state?.ConfigurationId, Status = _state?.State };
        }
    }

    /// <summary>
    /// The scan options of one item: the request's options, for this item, reporting into the
    /// batch's scan report folder.
    /// </summary>
    public static ScannerProcessArguments BuildArguments(string configurationPath, Guid customerId, Guid configurationId, BaseScanEnvironmentOptions options, ItemToScan item, string outputFolderPath) => new()
    {
        ConfigurationPath = configurationPath,
        Options = new EnvironmentScanProcessOptions
        {
            CustomerId = customerId,
            ConfigurationId = configurationId,
            ItemToScan = item,
            MaxThreads = Math.Max(1, options?.MaxThreads ?? 1),
            OutputFolderPath = outputFolderPath,
            ReportOnFilePermissions = options?.ReportOnFilePermissions ?? false,
            ScanSourceOption = options?.ScanSourceOption ?? ScanSourceOption.Both,
            ReportType = options?.ReportType ?? EnvironmentScanReportType.Undefined,
            RetryFailedUsers = options?.RetryFailedUsers ?? false,
            ShowAdditionalInformation = options?.ShowAdditionalInformation ?? false
        }
    };

    /// <summary>
    /// The items the request names, else the batch's items that are marked to migrate.
    /// </summary>
    public static List<ItemToScan> GetItemsToScan(BaseScanEnvironmentOptions options, IEnumerable<MigrationItem> migrationItems)
    {
        // A non-empty list in the request is used as given, without the Migrate filter or the mail
        // and file switches.
        if (options?.ItemsToScan is { Count: > 0 })
        {
            return options.ItemsToScan;
        }

        // With no options, both mail and files are scanned. Otherwise each switch is combined with
        // the item's own flags. For example, an item with Mail and Drive set, scanned with
        // IsMailScan true and IsFileScan false, gets ScanEmails true and ScanFiles false.
        var scanMail = options == null || options.IsMailScan;
        var scanFiles = options == null || options.IsFileScan;
        // Items not marked to migrate, or with an empty export name, are skipped.
        return migrationItems.Where(i => i.Migrate && !string.IsNullOrEmpty(i.ExportName)).Select(i => new ItemToScan
        {
            ExportUserName = i.ExportName,
            ImportUserName = i.ImportName,
            ExportType = i.ExportType.ToString(),
            ImportType = i.ImportType.ToString(),
            ArchivePath = i.ArchivePath,
            Password = i.Password,
            Folder = i.DocumentsPath,
            ScanEmails = scanMail && i.Mail,
            ScanCalendar = scanMail && i.Calendar,
            ScanContacts = scanMail && i.Contacts,
            ScanTasks = scanMail && i.Tasks,
            ScanNotes = scanMail && i.Notes,
            ScanFiles = scanFiles && i.Drive
        }).ToList();
    }

    /// <summary>
    /// Stopping counts as running, so a new Start waits until Run has written the final state.
    /// </summary>
    private static bool IsRunning(EnvironmentScannerStatus status) =>
        status is EnvironmentScannerStatus.FetchingItemsToScan or EnvironmentScannerStatus.Processing or EnvironmentScannerStatus.UpdateStatistics or EnvironmentScannerStatus.Stopping;

    private void Run(EnvironmentScanRequest request, ConfigurationEntry configuration, Guid customerId, CancellationToken token)
    {
        // Set when setup fails or any item ends badly. One failed item does not stop the rest.
        var failed = false;
        try
        {
            var items = GetItemsToScan(request.Options, _migrationItemRepository.GetByConfigurationId(configuration.Id));
            // The configuration file is written once and shared by all of the run's scan
            // processes.
            var configurationPath = ConfigurationFileWriter.Write(_storageLocationManager, customerId, configuration, DateTime.UtcNow);
            var outputFolder = _storageLocationManager.GetEnvironmentScanReportFolder(customerId, configuration.Id.ToString());
            SetState(EnvironmentScannerStatus.Processing);

            foreach (var item in items)
            {
                // Checked between items. A process that is already running is ended by the token
                // registration in RunScanProcess.
                if (token.IsCancellationRequested)
                {
                    break;
                }

                var arguments = BuildArguments(configurationPath, customerId, configuration.Id, request.Options, item, outputFolder);
                var exitCode = RunScanProcess(JsonConvert.SerializeObject(arguments), token);
                // A non-zero exit after cancellation comes from the kill, so it is not counted as
                // a failure.
                if (exitCode != 0 && !token.IsCancellationRequested)
                {
                    Logger.Warn("The scan of {0} in migration {1} ended with exit code {2}", item.ExportUserName, configuration.Id, exitCode);
                    failed = true;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "The scan of migration {0} failed", configuration.Id);
            failed = true;
        }

        // Cancellation takes precedence over failure: a scan stopped after one item failed ends as
        // Stopped, not Error.
        SetState(token.IsCancellationRequested ? EnvironmentScannerStatus.Stopped : failed ? EnvironmentScannerStatus.Error : EnvironmentScannerStatus.Complete);
    }

    private int RunScanProcess(string argumentsJson, CancellationToken token)
    {
        // The arguments travel as JSON in the environment variable, not on the command line.
        using var process = ProcessUtils.CreateProcessWithEnvironmentVariables(ScanProcessName, new Dictionary<string, string> { [ArgumentsVariable] = argumentsJson });
        // The process is started and stored under the lock, so Stop sees either no process or a
        // started one.
        lock (_gate)
        {
            process.Start();
            _process = process;
        }

        // Cancelling kills the process while WaitForExit blocks. The registration is disposed
        // before the process object, and a kill on an exited process is ignored.
        using (token.Register(() => { try { process.Kill(true); } catch { /* already ended */ } }))
        {
            process.WaitForExit();
        }

        lock (_gate)
        {
            // Cleared so a later Stop does not try to kill a process that has already ended.
            _process = null;
        }

        return process.ExitCode;
    }

    /// <summary>
    /// Takes the lock, then copies the current state's batch fields with the new status.
    /// </summary>
    private void SetState(EnvironmentScannerStatus status)
    {
        lock (_gate)
        {
            SetState(_state, status);
        }
    }

    /// <summary>
    /// Keeps the batch, project, source connection and environment of the given state and changes
    /// only the status.
    /// </summary>
    private void SetState(EnvironmentScanStateChangedEvent state, EnvironmentScannerStatus status)
    {
        SetState(new EnvironmentScanStateChangedEvent
        {
            ConfigurationId = state.ConfigurationId,
            ProjectId = state.ProjectId,
            SourceConnectionId = state.SourceConnectionId,
            DomainScanEnvironment = state.DomainScanEnvironment,
            State = status
        });
    }

    /// <summary>
    /// Every caller holds _gate. The publish task is not awaited, so state changes never wait on
    /// the web API.
    /// </summary>
    private void SetState(EnvironmentScanStateChangedEvent state)
    {
        _state = state;
        Logger.Info("Scan of migration {0}: {1}", state.ConfigurationId, state.State);
        _ = _eventsPublisher.PublishEnvironmentScanStateChanged(state);
    }
}
