/*
 * Copies failed-item retry records between a SQL database, scoped by import domain and
 * configuration id, and the per-user local store that FailedItemManager also opens. FromSqlite
 * merges a list of local records up, with SourceIds written as JSON text. ToSqlite runs only for
 * failed-items-only migrations and pulls the user's records down in pages of 1000, parsing
 * SourceIds back and bulk inserting each page. Both return quietly when the retry feature is off
 * or no SQL connection string is set, and both throw when ApplicationName is not a GUID. Database
 * calls go through the injected retry executer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core.Enums;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.FailedItems;

public class FailedItemsProvider : IFailedItemsProvider
{
    private static readonly Logger _logger = LogManager.GetLogger("FailedItemsProvider");

    private readonly SqlDatabase.Interfaces.IRepositoryFactory _repositoryFactory;
    private readonly IFeaturesConfiguration _featuresConfiguration;
    private readonly IRetryExecuter _retryExecuter;

    public FailedItemsProvider(
        SqlDatabase.Interfaces.IRepositoryFactory repositoryFactory,
        IFeaturesConfiguration featuresConfiguration,
        IRetryExecuter retryExecuter)
    {
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        _featuresConfiguration =
            featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
    }

    public void FromSqlite(Configuration configuration, List<FailedItemRetry> failedItems)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(failedItems, nameof(failedItems));

        if (!_featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            _logger.Trace("Feature Failure Items Retry is disabled");
            return;
        }

        // An empty list returns here, before the connection string and ApplicationName checks, so
        // an invalid GUID does not throw in that case.
        if (failedItems == null || failedItems.Count == 0)
        {
            return;
        }

        if (string.IsNullOrEmpty(configuration.SqlConnectionString))
        {
            _logger.Warn("No SQL connection string provided for Demigr8");
            return;
        }

        // ApplicationName serves as the configuration id that scopes rows in SQL. A non-GUID value
        // throws only after the flag and connection string checks have passed.
        if (!Guid.TryParse(configuration.ApplicationName, out var configurationId))
        {
            throw new ArgumentException("configuration.ApplicationName is not a valid GUID");
        }

        var domainFailedItemRetryRepository = CreateDomainFailedItemRetryRepository(configuration);

        // The whole list is merged in one call inside the executer. The projection is built inside
        // the lambda, so each retry attempt re-creates and re-sends every entry.
        _retryExecuter.Execute(() =>
        {
            domainFailedItemRetryRepository.MergeItems(configurationId, failedItems.Select(item =>
                    new SqlDatabase.Entries.DomainFailedItemRetryEntry
                    {
                        ConfigurationId = configurationId,
                        Id = item.Id,
                        UserId = item.UserId,
                        MigrationItemType = item.MigrationItemType,
                        MigrationPlatformExport = item.MigrationPlatformExport,
                        UserExportName = item.UserExportName,
                        SourceIds = JsonConvert.SerializeObject(item.SourceIds),
                    })
                .ToList());
        }, "Saving failed items");
    }

    public void ToSqlite(Configuration configuration, string userId, IUserStatistics statistics)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));

        if (!_featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            _logger.Trace("Feature Failure Items Retry is disabled");
            return;
        }

        // Other migration types return here without logging, because loading is needed only when
        // re-running failed items.
        if (configuration.MigrationType != MigrationType.RunFailedItemsOnly)
        {
            return;
        }

        if (string.IsNullOrEmpty(configuration.SqlConnectionString))
        {
            _logger.Warn("No SQL connection string provided for Demigr8");
            return;
        }

        statistics.UpdateStatus("Loading failed items", MigrationState.InProgress);

        var batchIndex = 0;
        const int batchSize = 1000;
        var load = true;

        // The GUID check happens after the status update, so a bad ApplicationName throws after
        // the status already shows "Loading failed items".
        if (!Guid.TryParse(configuration.ApplicationName, out var configurationId))
        {
            throw new ArgumentException("configuration.ApplicationName is not a valid GUID");
        }

        // This opens the same per-user store that FailedItemManager.GetFailedItems reads from, and
        // its schema is checked once before the first batch is inserted.
        var tempDbAccess = DbAccessFactory.Create(configuration, typeof(FailedItemRetry), userId, true);
        tempDbAccess.CheckSchema();

        var domainFailedItemRetryRepository = CreateDomainFailedItemRetryRepository(configuration);

        do
        {
            var failedItems = _retryExecuter.Execute(
                () => domainFailedItemRetryRepository.GetItems(configurationId, userId, batchIndex, batchSize),
                "Loading failed items",
                null,
                false);

            // Paging trace: with 2500 rows, page 0 and page 1 each return 1000 and batchIndex
            // advances, then page 2 returns 500 and stops the loop. With exactly 2000 rows, a
            // third empty page ends it instead.
            if (failedItems.Count > 0)
            {
                tempDbAccess.BulkInsert(failedItems.Select(item => new FailedItemRetry
                {
                    Id = item.Id,
                    UserId = item.UserId,
                    MigrationItemType = item.MigrationItemType,
                    MigrationPlatformExport = item.MigrationPlatformExport,
                    UserExportName = item.UserExportName,
                    SourceIds = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.SourceIds),
                }.AsDictionary()).ToList());

                // This literal must stay equal to batchSize. Otherwise a full page could be taken
                // as the last one, or a short page as a full one.
                if (failedItems.Count < 1000)
                {
                    load = false;
                }
                else
                {
                    batchIndex++;
                }
            }
            else
            {
                load = false;
            }
        } while (load);
    }

    /// <summary>
    /// A new repository is built on each call from the SQL connection string and import domain, so
    /// FromSqlite and ToSqlite share no repository state.
    /// </summary>
    private SqlDatabase.Interfaces.IDomainFailedItemRetryRepository CreateDomainFailedItemRetryRepository(
        Configuration configuration)
    {
        return _repositoryFactory.BuildDomainFailedItemRetryRepository(configuration.SqlConnectionString,
            configuration.ImportDomain);
    }
}
