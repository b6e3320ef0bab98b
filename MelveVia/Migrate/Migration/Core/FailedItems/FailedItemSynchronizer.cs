/*
 * Copies and deletes failed-item retry records between a per-user local store and a central SQL
 * table keyed by the migration's GUID. Each public method checks its arguments, then calls
 * TryGetRepository, which decides whether the feature applies and builds the repository; when that
 * returns false, the method silently does nothing. Synchronize reads one user's local records,
 * maps each to a central entry, and passes the whole list to MergeItems in one call. ClearAll and
 * ClearForUser delete central rows for the whole migration or for one user.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.FailedItems;

/// <summary>
/// Checks both dependencies for null when constructed; passing null throws ArgumentNullException.
/// </summary>
public class FailedItemSynchronizer : IFailedItemSynchronizer
{
    private static readonly Logger _logger = LogManager.GetLogger("FailedItemSynchronizer");

    private readonly IFeaturesConfiguration _featuresConfiguration;
    private readonly SqlDatabase.Interfaces.IRepositoryFactory _repositoryFactory;

    public FailedItemSynchronizer(IFeaturesConfiguration featuresConfiguration,
        SqlDatabase.Interfaces.IRepositoryFactory repositoryFactory)
    {
        _featuresConfiguration = featuresConfiguration
                                 ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        _repositoryFactory = repositoryFactory
                             ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    /// <summary>
    /// Merges the user's failed items kept in the local store into the central table of the
    /// migration, so that a later failed-items run on any server finds them.
    /// </summary>
    public void Synchronize(Configuration configuration, string userId)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        // With the feature off or no connection string, the method returns before the local store
        // is opened, so nothing is read or logged.
        if (!TryGetRepository(configuration, out var repository, out var configurationId))
        {
            return;
        }

        var dbAccess = DbAccessFactory.Create(configuration, typeof(FailedItemRetry), userId, true);
        // Only rows whose UserId equals the given user are loaded; an empty result still reaches
        // MergeItems as an empty list.
        var failedItems = dbAccess.GetObjects<FailedItemRetry>(new Dictionary<string, object> { { "UserId", userId } });
        _logger.Debug("Synchronizing {0} failed items of user {1}", failedItems.Count, userId);
        // SourceIds is stored as a JSON string in the central entry, and every entry carries the
        // same configurationId that is also passed to MergeItems.
        repository.MergeItems(configurationId, failedItems.Select(item => new SqlDatabase.Entries.DomainFailedItemRetryEntry
        {
            ConfigurationId = configurationId,
            Id = item.Id,
            UserId = item.UserId,
            MigrationItemType = item.MigrationItemType,
            MigrationPlatformExport = item.MigrationPlatformExport,
            UserExportName = item.UserExportName,
            SourceIds = JsonConvert.SerializeObject(item.SourceIds),
        }).ToList());
    }

    public void ClearAll(Configuration configuration)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        if (TryGetRepository(configuration, out var repository, out var configurationId))
        {
            repository.DeleteItemsForConfiguration(configurationId);
        }
    }

    public void ClearForUser(Configuration configuration, string userId)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        if (TryGetRepository(configuration, out var repository, out var configurationId))
        {
            repository.DeleteItemsForUser(configurationId, userId);
        }
    }

    /// <summary>
    /// As FailedItemsProvider does: nothing happens with the feature off or without a SQL
    /// connection string, and the application name is the migration's id in the central table.
    /// </summary>
    private bool TryGetRepository(Configuration configuration, out SqlDatabase.Interfaces.IDomainFailedItemRetryRepository repository, out Guid configurationId)
    {
        repository = null;
        configurationId = Guid.Empty;
        // This check comes before the GUID parse, so a malformed ApplicationName throws only when
        // the feature is on and a connection string is set.
        if (!_featuresConfiguration.FeatureFailureItemsRetryEnabled || string.IsNullOrEmpty(configuration.SqlConnectionString))
        {
            return false;
        }

        if (!Guid.TryParse(configuration.ApplicationName, out configurationId))
        {
            // For example, an ApplicationName of "not-a-guid" fails TryParse here and throws
            // instead of returning false.
            throw new ArgumentException("configuration.ApplicationName is not a valid GUID");
        }

        // A new repository is built on each call; nothing is cached between calls.
        repository = _repositoryFactory.BuildDomainFailedItemRetryRepository(configuration.SqlConnectionString, configuration.ImportDomain);
        return true;
    }
}
