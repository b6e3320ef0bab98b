/*
 * Stores and queries failed-item retry records for a configuration in PostgreSQL by calling named
 * functions from CustomPostgreDatabaseFunctions. Reads, and deletes scoped to a configuration or
 * user, go through the base helpers GetListFunction and ExecuteFunction. The two batch operations,
 * DeleteItems and MergeItems, work differently: each gets a cached NpgsqlDataSource, builds the
 * call text with a base query builder, and runs it through Dapper on a connection it opens itself.
 * The two type queries fold the returned rows into sets, so repeated types collapse.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Entries;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Entries.Types;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Models.Types;
using MelveVia.Migrate.Migration.Core.TotalStats;
using Dapper;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

public class DomainFailedItemRetryRepositoryPostgre : BaseRepositoryPostgre<DomainFailedItemRetryEntry>, IDomainFailedItemRetryRepository
{
    public DomainFailedItemRetryRepositoryPostgre(string connectionString, IRetryExecuter retryExecuter) 
        : base(connectionString, retryExecuter) { }

    public void DeleteItems(IList<long> identityIds)
    {
        // The data source is requested for IdentityBigIntegerPostgre, the element type of the
        // array sent below, and is cached under this class's name.
        var dataSource =
            NpgsqlDataSourceCache.GetDataSource<IdentityBigIntegerPostgre>(_connectionString, nameof(DomainFailedItemRetryRepositoryPostgre));

        // Each id is wrapped so that the whole list travels as one array parameter. An empty list
        // still makes a call, with an empty array. A null list throws ArgumentNullException from
        // Select before any connection is opened.
        var param = new { identityIds = identityIds.Select(c => new IdentityBigIntegerPostgre { Id = c })
            .ToArray() };

        var funcName = nameof(CustomPostgreDatabaseFunctions.DeleteItemsDomainFailedItemRetry);

        // The call text is built from the function name and the same param object that is executed
        // below. The value returned by Execute is not used.
        var returnedQueryValue = QueryToExecuteFunctionWithReturnedValue(funcName, param);

        using (var connection = dataSource.OpenConnection())
        {
            connection.Execute(
                returnedQueryValue,
                param
            );
        }
    }

    /// <summary>
    /// Paging is delegated: pageNumber and pageSize go unchanged to GetItemsDomainFailedItemRetry,
    /// together with the configuration and user. The guards run before any database call.
    /// </summary>
    public IList<DomainFailedItemRetryEntry> GetItems(Guid configurationId, string userId, int pageNumber, int pageSize)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsNegative(pageNumber, nameof(pageNumber));
        ThrowIf.Argument.IsNegative(pageSize, nameof(pageSize));

        return GetListFunction<DomainFailedItemRetryEntry>(nameof(CustomPostgreDatabaseFunctions.GetItemsDomainFailedItemRetry),
             new { configurationId = configurationId, userId = userId, pageNumber = pageNumber, pageSize = pageSize });
    }

    public void DeleteItemsForConfiguration(Guid configurationId)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        ExecuteFunction(nameof(CustomPostgreDatabaseFunctions.DeleteItemsForConfigurationDomainFailedItemRetry),
            new { configurationId = configurationId });
    }

    public void DeleteItemsForUser(Guid configurationId, string userId)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));

        ExecuteFunction(nameof(CustomPostgreDatabaseFunctions.DeleteItemsForUserDomainFailedItemRetry),
            new { configurationId = configurationId, userId = userId });
    }

    /// <summary>
    /// Groups the returned (user, type) rows by user id into one set per user, so duplicate types
    /// collapse and users with no rows are absent. Example: rows (u1,A), (u1,A), (u2,B) give {u1:
    /// {A}, u2: {B}}, and no rows give an empty dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlySet<MessageType>> GetFailedItemTypesByUser(Guid configurationId)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

        var rows = GetListFunction<FailedItemTypeByUserRow>(
            nameof(CustomPostgreDatabaseFunctions.GetFailedItemTypesByUserDomainFailedItemRetry),
            new { configurationId = configurationId }
        );

        var result = new Dictionary<string, IReadOnlySet<MessageType>>();

        foreach (var userGroup in rows.GroupBy(c => c.UserId))
        {
            result[userGroup.Key] = new HashSet<MessageType>(
                userGroup.Select(c => c.MigrationItemType));
        }

        return result;
    }

    /// <summary>
    /// Works like the per-user grouping, but for one user. The set removes duplicate types, and no
    /// rows give an empty set.
    /// </summary>
    public IReadOnlySet<MessageType> GetFailedItemTypesForUser(Guid configurationId, string userId)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));

        var rows = GetListFunction<FailedItemTypeRow>(
            nameof(CustomPostgreDatabaseFunctions.GetFailedItemTypesForUserDomainFailedItemRetry),
            new { configurationId = configurationId, userId = userId }
        );

        return new HashSet<MessageType>(
            rows.Select(c => c.MigrationItemType));
    }

    public void MergeItems(Guid configurationId, IList<DomainFailedItemRetryEntry> items)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        ThrowIf.Argument.IsNull(items, nameof(items));

        // Unlike DeleteItems, this data source is requested for FailedItemRetryPostge and cached
        // under GlobalMigrationPostgreDatabaseCreator.GlobalDb.
        var dataSource = NpgsqlDataSourceCache.GetDataSource<FailedItemRetryPostge>(_connectionString,
            GlobalMigrationPostgreDatabaseCreator.GlobalDb);

        // Every item is converted to FailedItemRetryPostge and sent in a single function call with
        // the configuration id. An empty list sends an empty array.
        var param = new
        {
            configurationId = configurationId,
            items = items.Select(c => new FailedItemRetryPostge(c)).ToArray()
        };

        var funcName = nameof(CustomPostgreDatabaseFunctions.AddOrUpdateItemsDomainFailedItemRetry);
        var query = QueryToExecuteFunction(funcName, param);

        using (var connection = dataSource.OpenConnection())
        {
            connection.Execute(
                query,
                param
            );
        }
    }

    /// <summary>
    /// Dapper maps result columns to these properties by name, so the property names must match the
    /// column names the function returns.
    /// </summary>
    private class FailedItemTypeByUserRow
    {
        public string UserId { get; set; } = string.Empty;
        public MessageType MigrationItemType { get; set; }
    }

    private class FailedItemTypeRow
    {
        public MessageType MigrationItemType { get; set; }
    }
}
