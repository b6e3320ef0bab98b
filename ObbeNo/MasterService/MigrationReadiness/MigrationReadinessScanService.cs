/*
 * Start claims the batch in a dictionary of cancellation sources, loads and deserializes its
 * stored configuration, and writes its files. It then resets and inserts the scan entry and runs
 * the scanner on a thread-pool task, collecting each test the scanner reports. Stop finds the same
 * source and cancels it, which ends the scan at its next cancellation check, and Start records the
 * outcome as Cancelled. Whatever the outcome, Start frees the batch, updates the entry and
 * publishes completion. WriteResults runs only when the scan reaches its end.
 */
using System.Collections.Concurrent;
using System.Globalization;
using CsvHelper;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;
using ObbeNo.DataAccess.Models.MigrationReadiness;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.MasterService.MigrationReadiness;

/// <summary>
/// Runs a batch's readiness scan: the batch's scan entry (which the web API leaves Pending) goes
/// InProgress, the batch's folders (its local caches) are made, each test is stored as it ends and the web API is polled, and at the end the entry
/// holds the outcome (Completed, CompletedWithWarnings when a test did not succeed, Cancelled after
/// a stop, Failed when the scan itself failed), the warnings, the date and a CSV of the tests, and
/// the web API hears that the scan completed.
/// </summary>
public class MigrationReadinessScanService : IMigrationReadinessScanService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationReadinessScanService));

    private readonly IConfigurationRepository _configurationRepository;
    private readonly IMigrationReadinessRepository _readinessRepository;
    private readonly IReadinessScannerFactory _scannerFactory;
    private readonly IEventsPublisher _eventsPublisher;
    private readonly IConfigurationFileRepository _configurationFileRepository;
    /// <summary>
    /// Holds one cancellation source per batch whose scan is running, keyed by configuration id. It
    /// is both the guard against a second scan of the same batch and the way Stop reaches a running
    /// scan.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _running = new();

    public MigrationReadinessScanService(IConfigurationRepository configurationRepository, IMigrationReadinessRepository readinessRepository,
        IReadinessScannerFactory scannerFactory, IEventsPublisher eventsPublisher, IConfigurationFileRepository configurationFileRepository)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _readinessRepository = readinessRepository ?? throw new ArgumentNullException(nameof(readinessRepository));
        _scannerFactory = scannerFactory ?? throw new ArgumentNullException(nameof(scannerFactory));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
    }

    public async Task Start(MigrationReadinessScanRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var cancellation = new CancellationTokenSource();
        // A second Start for the same batch only logs and returns, without changing the entry or
        // publishing anything.
        if (!_running.TryAdd(request.ConfigurationId, cancellation))
        {
            Logger.Warn("The readiness scan of {0} is running already", request.ConfigurationId);
            return;
        }

        var entry = _readinessRepository.Get(request.ConfigurationId) ?? new MigrationReadinessEntry { ConfigurationId = request.ConfigurationId };
        try
        {
            var stored = ConfigurationFileWriter.GetConfiguration(_configurationRepository, request.ConfigurationId.ToString(), out _);
            var configuration = ConfigurationUtils.DeserializeConfiguration(stored.Configuration, request.ConfigurationId, false);
            ConfigurationFileWriter.WriteFiles(_configurationFileRepository, configuration, request.ConfigurationId);
            entry.ImportDomain = configuration.ImportDomain;
            // These fields are reset before the entry is stored, so a rerun does not carry the
            // last scan's status or warnings while it runs.
            entry.Status = MigrationReadinessStatus.InProgress;
            entry.IsCompleted = false;
            entry.Warnings = MigrationReadinessWarning.None;
            _readinessRepository.Insert(entry);

            BatchFolders.Create(configuration);
            // Each scan gets its own folder under the batch's readiness results folder, named by
            // its start time in UTC as a 14-digit stamp running from year down to second.
            var resultsFolder = Path.Combine(configuration.StorageContext.GetBaseMigrationReadinessScanResultsFolder(configuration.ApplicationName),
                DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(resultsFolder);
            var tests = new List<MigrationReadinessTestEntry>();
            // The same token goes to the scanner and to Task.Run. A stop before the task starts
            // cancels the task, and a stop during the scan ends it at the scanner's next check;
            // both arrive here as OperationCanceledException.
            await Task.Run(() => _scannerFactory.Create(configuration, resultsFolder, cancellation.Token).Scan((type, result) =>
            {
                var test = new MigrationReadinessTestEntry
                {
                    ConfigurationId = request.ConfigurationId, ValidatorType = (int)type, Title = result.TestTitle, Message = result.Message, Status = result.Status
                };
                // Each test is stored as soon as it is reported, before the polling event below is
                // sent; the list keeps the tests for the CSV.
                _readinessRepository.AddTest(test);
                tests.Add(test);
                // Warnings are combined with OR, so a flag set by any test stays on the entry.
                entry.Warnings |= result.Warnings;
                _ = _eventsPublisher.PublishPollingMigrationReadinessScan(new PublishPollingMigrationReadinessScanRequest
                {
                    Id = request.Id, ConfigurationId = request.ConfigurationId, CustomerId = request.CustomerId, UserId = request.UserId
                });
            }), cancellation.Token);

            entry.ResultsPath = WriteResults(resultsFolder, tests);
            // Completed requires every test to be Success or Info and no warning flag; a single
            // Failed test, or any flag, gives CompletedWithWarnings. A scan with no tests and no
            // flags counts as Completed.
            entry.Status = tests.All(t => t.Status is TestStatus.Success or TestStatus.Info) && entry.Warnings == MigrationReadinessWarning.None
                ? MigrationReadinessStatus.Completed
                : MigrationReadinessStatus.CompletedWithWarnings;
        }
        catch (OperationCanceledException)
        {
            // After a stop the entry keeps the warnings gathered so far but gets no results path,
            // because the CSV is written only when a scan reaches its end.
            entry.Status = MigrationReadinessStatus.Cancelled;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "The readiness scan of {0} failed", request.ConfigurationId);
            entry.Status = MigrationReadinessStatus.Failed;
            entry.Warnings |= MigrationReadinessWarning.ScanError;
        }
        finally
        {
            // The batch is freed before the entry is written, so a new Start for it is accepted
            // from this point.
            _running.TryRemove(request.ConfigurationId, out _);
        }

        entry.IsCompleted = true;
        entry.CompletedDate = DateTime.UtcNow;
        // This write replaces the Cancelling status that Stop stores. Stop stores Cancelling
        // before it cancels, and Start can only see the cancellation after that.
        _readinessRepository.Update(entry);
        Logger.Info("The readiness scan of {0} ended: {1}", request.ConfigurationId, entry.Status);
        await _eventsPublisher.PublishCompleteMigrationReadinessScan(new PublishCompleteMigrationReadinessScanRequest
        {
            Id = request.Id, ConfigurationId = request.ConfigurationId, CustomerId = request.CustomerId, UserId = request.UserId
        });
    }

    /// <summary>
    /// A stop for a batch whose scan is not running leaves its entry as it is.
    /// </summary>
    public void Stop(MigrationReadinessScanRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (_running.TryGetValue(request.ConfigurationId, out var cancellation))
        {
            var entry = _readinessRepository.Get(request.ConfigurationId);
            if (entry != null)
            {
                entry.Status = MigrationReadinessStatus.Cancelling;
                _readinessRepository.Update(entry);
            }

            cancellation.Cancel();
        }
    }

    /// <summary>
    /// The tests, one a line (group, title, status, message), as the scan's result file.
    /// </summary>
    private static string WriteResults(string folder, List<MigrationReadinessTestEntry> tests)
    {
        var path = Path.Combine(folder, "MigrationReadiness.csv");
        using var writer = new StreamWriter(path, false);
        using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture);
        // CsvHelper writes a header from the anonymous type's property names, then one row per
        // test. The stored validator number is cast back to its enum so the group shows by name.
        csv.WriteRecords(tests.Select(t => new
        {
            Group = ((Domain.MigrationReadiness.Validators.ValidatorType)t.ValidatorType).ToString(), t.Title, Status = t.Status.ToString(), t.Message
        }));
        return path;
    }
}
