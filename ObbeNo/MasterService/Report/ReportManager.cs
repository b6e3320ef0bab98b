/*
 * Builds a batch's reports in the background. Generate loads the batch's stored configuration and
 * picks the report type. A task then makes a time-stamped folder under the batch's results folder
 * and runs the writer it was given. It then zips the folder into the report store through Save,
 * copies the files into the latest archive, deletes the folder and publishes a completion event.
 * GenerateReport's writer adds user statistics, item results and the HTML report, and
 * GenerateFailureItemsReport's writer adds one file per user of failed imports. Callers return
 * before any file exists, so the event is the only sign that a report is done.
 */
using System.Globalization;
using System.IO.Compression;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Migrate.Migration.MigrationProcess.MigrationResults;
using MelveVia.Migrate.Migration.Report;
using NLog;
using Npgsql;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.MasterService.Report;

/// <summary>
/// Makes a batch's reports from its stores, in a folder of the batch's results: the migration
/// report of the batch's items, or of one (the users' statistics and item results as the results
/// generator writes them, and the HTML report of <see cref="ReportGenerator"/>: the job's, or the
/// item's), and the failed items report (the failed imports' rows, a file a user, as the results
/// generator writes item results). The folder, zipped, is the batch's report of its kind
/// (<c>ConfigurationReports</c>); its files are also copied into the batch's latest archive,
/// where <c>api/Archive</c>'s download reads them.
/// </summary>
public class ReportManager : IReportManager
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ReportManager));

    private readonly IConfigurationRepository _configurationRepository;
    private readonly IConfigurationReportRepository _configurationReportRepository;
    private readonly IArchiveStatisticMigrationRepository _archiveRepository;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly ITotalStatisticsFactory _totalStatisticsFactory;
    private readonly IEventsPublisher _eventsPublisher;
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IRepositoryFactory _repositoryFactory;

    /// <summary>
    /// Every dependency is required: a null one throws ArgumentNullException here, before any
    /// report is asked for.
    /// </summary>
    public ReportManager(IConfigurationRepository configurationRepository, IConfigurationReportRepository configurationReportRepository,
        IArchiveStatisticMigrationRepository archiveRepository, IStorageLocationManager storageLocationManager, ITotalStatisticsFactory totalStatisticsFactory,
        IEventsPublisher eventsPublisher, IMigrationItemRepository migrationItemRepository,
        IConnectionFactory connectionFactory, IRepositoryFactory repositoryFactory)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _configurationReportRepository = configurationReportRepository ?? throw new ArgumentNullException(nameof(configurationReportRepository));
        _archiveRepository = archiveRepository ?? throw new ArgumentNullException(nameof(archiveRepository));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _totalStatisticsFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    /// <summary>
    /// A null or empty item id covers every item of the batch (stored type Total, HTML type Total);
    /// any other id covers just that item (Individual, SingleIndividual).
    /// </summary>
    public void GenerateReport(Guid configurationId, string migrationItemId) =>
        Generate(configurationId, migrationItemId, false, (configuration, folder, dateString) =>
        {
            // For example, an item id of "u1" gives the list ["u1"], while an empty id gives one
            // name per stored migration item of the batch.
            var ids = string.IsNullOrEmpty(migrationItemId) ? GetItemIds(configurationId) : [migrationItemId];
            MigrationResultsGenerator.WriteUserStatistics(configuration, folder, ids);
            // With no ids the store is not queried and the list stays empty; otherwise each id
            // becomes one UserId equality constraint.
            var users = ids.Count == 0 ? [] : DbAccessFactory.Create(configuration, typeof(UserStatistics))
                .GetObjects<UserStatistics>(ids.Select(id => new DbConstraint { Name = "UserId", Value = id, Operator = "=" }).ToList(), null, true);
            var exports = new List<ItemResultExport>();
            var imports = new List<ItemResultImport>();
            // Only users with item results get export and import files; their rows are also read
            // back from the store so that the HTML report can list them.
            foreach (var user in users.Where(u => u.HasItemResults()))
            {
                MigrationResultsGenerator.WriteItemResults(() => new ItemResultExport(configuration), configuration, folder, user.UserId);
                MigrationResultsGenerator.WriteItemResults(() => new ItemResultImport(configuration), configuration, folder, user.UserId);
                exports.AddRange(ReadItemResults<ItemResultExport>(configuration, user.UserId));
                imports.AddRange(ReadItemResults<ItemResultImport>(configuration, user.UserId));
            }

            // The batch's totals summed from its users' statistics, as the run's collector sums
            // them (its link-parser totals call a database function that no file holds).
            _totalStatisticsFactory.GetSchemaHelper(configurationId).CheckSchema();
            // The batch's own database is on the connection factory's server, with the same
            // settings, and is named after the batch id in lower case.
            var batchDatabase = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString) { Database = configurationId.ToString().ToLower() };
            _repositoryFactory.BuildTotalStatisticsRepository(batchDatabase.ConnectionString).RecalculateTotalStatistics(Guid.Empty);
            // The reader runs after the recalculation, so the totals it returns already include
            // the users' latest statistics.
            var total = _totalStatisticsFactory.GetReader(configurationId).Get();
            try
            {
                // The folder from Generate ends in a separator, which is trimmed here before the
                // HTML generator gets it.
                ReportGenerator.GenerateHtmlReports(configuration, folder.TrimEnd(Path.DirectorySeparatorChar), configuration.ImportDomain, total,
                    users.Cast<IUserStatistics>().ToList(), exports, imports, string.Empty, string.Empty, string.Empty, dateString,
                    string.IsNullOrEmpty(migrationItemId) ? ReportType.Total : ReportType.SingleIndividual);
            }
            catch (Exception ex)
            {
                // The HTML report's texts are hidden strings, read by a decoder whose resource is
                // not in the repository: the report keeps its statistics and item results.
                Logger.Error(ex, "The HTML report of {0} {1} could not be written", configurationId, migrationItemId);
            }
        });

    /// <summary>
    /// Failed import rows are grouped by UserId and written in id order, one file per user named by
    /// the id; with no rows no file is written, and the empty folder is still zipped and stored.
    /// </summary>
    public void GenerateFailureItemsReport(Guid configurationId, string migrationItemId) =>
        Generate(configurationId, migrationItemId, true, (configuration, folder, _) =>
        {
            var store = DbAccessFactory.Create(configuration, typeof(ItemResultImportFailure));
            // Without an item id every failed import of the batch is read; otherwise only the rows
            // whose UserId equals the id.
            var failed = string.IsNullOrEmpty(migrationItemId)
                ? store.GetObjects<ItemResultImportFailure>()
                : store.GetObjects<ItemResultImportFailure>(new Dictionary<string, object> { ["UserId"] = migrationItemId });
            foreach (var user in failed.GroupBy(f => f.UserId).OrderBy(u => u.Key))
            {
                MigrationResultsGenerator.WriteDataSetToFile(user, folder, user.Key);
            }
        });

    /// <summary>
    /// Loading the configuration and creating the batch's folders run on the caller's thread, so a
    /// failure there throws to the caller and no completion event is published.
    /// </summary>
    private void Generate(Guid configurationId, string migrationItemId, bool failureItems, Action<Configuration, string, string> write)
    {
        var stored = ConfigurationFileWriter.GetConfiguration(_configurationRepository, configurationId.ToString(), out _);
        var configuration = ConfigurationUtils.DeserializeConfiguration(stored.Configuration, configurationId, false);
        BatchFolders.Create(configuration);
        // The failure flag and whether an item id is given pick one of four types; for example,
        // failureItems true with id "u1" gives FailureItemsIndividual.
        var reportType = failureItems
            ? string.IsNullOrEmpty(migrationItemId) ? ConfigurationReportType.FailureItems : ConfigurationReportType.FailureItemsIndividual
            : string.IsNullOrEmpty(migrationItemId) ? ConfigurationReportType.Total : ConfigurationReportType.Individual;
        // The task is not awaited; the lambda returns the publish task, so the run ends when
        // publishing does.
        _ = Task.Run(() =>
        {
            // One timestamp names the folder, stamps the stored entry and goes in the event, so
            // all three match.
            var generatedOn = DateTime.UtcNow;
            var state = GenerateReportState.Completed;
            try
            {
                // The time is formatted with the invariant culture as
                // year-month-day_hour-minute-second, so the folder name has no separators that
                // differ by locale.
                var dateString = generatedOn.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
                var folder = Path.Combine(configuration.StorageContext.GetBaseResultsFolder(configuration.ApplicationName), $"{reportType}-{dateString}") + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(folder);
                write(configuration, folder, dateString);
                Save(configurationId, migrationItemId, reportType, folder, generatedOn);
                // The folder is deleted only after Save succeeds; any earlier exception leaves it
                // on disk.
                Directory.Delete(folder, true);
                Logger.Info("The {0} report of {1} {2} is made", reportType, configurationId, migrationItemId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "The {0} report of {1} {2} failed", reportType, configurationId, migrationItemId);
                // Any failure in the writer, Save or the delete ends here, and the event is still
                // published, with state Failure.
                state = GenerateReportState.Failure;
            }

            return _eventsPublisher.PublishGenerateReportCompleted(new GenerateReportCompletedEvent
            {
                ConfigurationId = configurationId, MigrationItemId = migrationItemId, State = state, GeneratedOn = generatedOn, IsFailureItemsReport = failureItems
            });
        });
    }

    /// <summary>
    /// The folder's files are zipped in memory, without the folder itself as a root entry, and
    /// stored as one entry; a null item id is stored as an empty string.
    /// </summary>
    private void Save(Guid configurationId, string migrationItemId, ConfigurationReportType reportType, string folder, DateTime generatedOn)
    {
        using (var zip = new MemoryStream())
        {
            ZipFile.CreateFromDirectory(folder, zip, CompressionLevel.Optimal, includeBaseDirectory: false);
            _configurationReportRepository.Save(new ConfigurationReportEntry
            {
                ConfigurationId = configurationId, ReportType = reportType, MigrationItemId = migrationItemId ?? string.Empty, ReportData = zip.ToArray(), GeneratedOn = generatedOn
            });
        }

        // Copying to the archive happens only when the batch has a latest archive; if it fails,
        // the zip is already stored but Generate reports Failure.
        if (_archiveRepository.GetLatestArchive(configurationId) is { } archive)
        {
            var archiveFolder = _storageLocationManager.GetArchivesFolder(archive.Id, true);
            // Only the folder's top-level files are copied, and any file of the same name in the
            // archive folder is overwritten.
            foreach (var file in Directory.GetFiles(folder))
            {
                File.Copy(file, Path.Combine(archiveFolder, Path.GetFileName(file)), true);
            }
        }
    }

    /// <summary>
    /// The batch's items as its runs name them (the import name, else the export name).
    /// </summary>
    private List<string> GetItemIds(Guid configurationId) =>
        _migrationItemRepository.GetByConfigurationId(configurationId)
            .Select(i => string.IsNullOrEmpty(i.ImportName) ? i.ExportName : i.ImportName)
            .ToList();

    /// <summary>
    /// Multi-server batches read from the store named "Master"; other batches read from a store
    /// named by the user id; both filter the rows by UserId.
    /// </summary>
    private static List<T> ReadItemResults<T>(Configuration configuration, string userId) where T : ItemResult, new() =>
        (configuration.MultiServerMigration
            ? DbAccessFactory.CreateNonCached(configuration, typeof(T), "Master", true, true)
            : DbAccessFactory.CreateNonCached(configuration, typeof(T), userId, true))
        .GetObjects<T>(new Dictionary<string, object> { ["UserId"] = userId });
}
