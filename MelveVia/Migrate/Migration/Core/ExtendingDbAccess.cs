/*
 * Decorates another IDbAccess so that each connection obtained through GetConnection first runs a
 * fixed list of SQL statements, in list order, before it reaches the caller. Every other member
 * forwards to the inner access with the same arguments and returns its result unchanged. The inner
 * access's own connection handling does not pass through this class. The statements therefore
 * reach its operations only when a caller passes a connection from GetConnection into a member
 * that accepts one, such as the Save overloads.
 */
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using System.Data;

namespace MelveVia.Migrate.Migration.Core;

internal sealed class ExtendingDbAccess(IDbAccess innerDbAccess, IReadOnlyList<string> initializationCommands) : IDbAccess
{
	/// <summary>
	/// Primary-constructor parameters are copied into null-checked fields, so a null argument
	/// throws at construction rather than on first use.
	/// </summary>
	private readonly IDbAccess innerDbAccess =
		innerDbAccess ?? throw new ArgumentNullException(nameof(innerDbAccess));

	private readonly IReadOnlyList<string> initializationCommands =
		initializationCommands ?? throw new ArgumentNullException(nameof(initializationCommands));

	public IDbConnection GetConnection()
	{
		var connection = innerDbAccess.GetConnection();
		// An empty list returns the inner connection untouched. Otherwise the statements run one
		// after another on the same connection, and an exception from any one propagates, skipping
		// the rest and returning nothing.
		foreach (var sql in initializationCommands)
		{
			// Each command is disposed after it runs while the connection stays with the caller.
			// ExecuteNonQuery needs an open connection, so this relies on the inner GetConnection
			// returning one.
			using var command = connection.CreateCommand();
			command.CommandText = sql;
			// Row counts are discarded, because the statements run only for their effect on the
			// connection.
			command.ExecuteNonQuery();
		}

		return connection;
	}

	/// <summary>
	/// From here down, table and data operations reach the inner access unchanged, with no
	/// statement run beforehand.
	/// </summary>
	public bool DoExistingTablesHaveData() => innerDbAccess.DoExistingTablesHaveData();

	public void Clear() => innerDbAccess.Clear();

	public bool Delete(string id) => innerDbAccess.Delete(id);

	public bool Delete(List<DbConstraint> customConstraints) =>
		innerDbAccess.Delete(customConstraints);

	/// <summary>
	/// Default values here apply only when the call is made through this class type. Calls through
	/// IDbAccess use the interface's own defaults, and whatever value arrives is passed on.
	/// </summary>
	public void BulkDelete(IEnumerable<DbConstraint> customConstraints,
		IEnumerable<string> primaryKeys, int chunkSize = 1000) =>
		innerDbAccess.BulkDelete(customConstraints, primaryKeys, chunkSize);

	public void DeleteBackingFile() => innerDbAccess.DeleteBackingFile();

	public TableEntry[] GetEntries(string tableName, string column, string order) =>
		innerDbAccess.GetEntries(tableName, column, order);

	public TableEntry[] GetEntries(string tableName, string column, string order, string filter) =>
		innerDbAccess.GetEntries(tableName, column, order, filter);

	public TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints,
		string order) =>
		innerDbAccess.GetEntriesOrdered(constraints, order);

	public TableEntry[] GetEntriesOrdered<TO>(Dictionary<string, object> constraints,
		List<SortColumn> order) =>
		innerDbAccess.GetEntriesOrdered<TO>(constraints, order);

	public TableEntry[] GetAllEntries() => innerDbAccess.GetAllEntries();

	public TableEntry[] GetEntries(string tableName, string id) =>
		innerDbAccess.GetEntries(tableName, id);

	public TableEntry[] GetEntries(Dictionary<string, object> constraints, bool combineWithOr) =>
		innerDbAccess.GetEntries(constraints, combineWithOr);

	/// <summary>
	/// The same default-value rule as BulkDelete applies to paging, guaranteedUniqueness and
	/// totalCount in these GetObjects overloads.
	/// </summary>
	public List<T> GetObjects<T>(Dictionary<string, object> filter = null, Paging paging = null,
		bool guaranteedUniqueness = false, int totalCount = -1) where T : new() =>
		innerDbAccess.GetObjects<T>(filter, paging, guaranteedUniqueness, totalCount);

	public List<T> GetObjects<T>(List<KeyValuePair<string, object>> filter,
		Paging paging = null, bool guaranteedUniqueness = false, int totalCount = -1)
		where T : new() =>
		innerDbAccess.GetObjects<T>(filter, paging, guaranteedUniqueness, totalCount);

	public List<T> GetObjects<T>(List<DbConstraint> filter, Paging paging = null,
		bool guaranteedUniqueness = false, int totalCount = -1)
		where T : new() =>
		innerDbAccess.GetObjects<T>(filter, paging, guaranteedUniqueness, totalCount);

	public List<TO> GetObjectsByCustomQuery<TO>(string query,
		Dictionary<string, object> parameters)
		where TO : new() =>
		innerDbAccess.GetObjectsByCustomQuery<TO>(query, parameters);

	public PartialMailEntry GetPartialMailEntry(string guid) =>
		innerDbAccess.GetPartialMailEntry(guid);

	public bool Load(object o, string guid) => innerDbAccess.Load(o, guid);

	public object LoadSingleValue(string tableName, object guid) =>
		innerDbAccess.LoadSingleValue(tableName, guid);

	public void Recreate() => innerDbAccess.Recreate();

	public void CheckSchema() => innerDbAccess.CheckSchema();

	public bool Exists(object o) => innerDbAccess.Exists(o);

	public int Count(List<DbConstraint> customConstraints) =>
		innerDbAccess.Count(customConstraints);

	/// <summary>
	/// A connection from this class's GetConnection, passed here, carries the initialization
	/// statements into the inner save. A null connection leaves the choice of connection to the
	/// inner access.
	/// </summary>
	public bool Save(object o, IDbConnection connection = null) =>
		innerDbAccess.Save(o, connection);

	public bool Save(object o, bool saveDependentObjects,
		IDbConnection connection = null) =>
		innerDbAccess.Save(o, saveDependentObjects, connection);

	public void Increment(object o, string counterName) =>
		innerDbAccess.Increment(o, counterName);

	public void Increment(object o, Dictionary<string, long> incrementedProperties) =>
		innerDbAccess.Increment(o, incrementedProperties);

	public void SaveSingleObject(object o, Dictionary<string, object> columns) =>
		innerDbAccess.SaveSingleObject(o, columns);

	public void SaveSingleObject(object o, string key, object value) =>
		innerDbAccess.SaveSingleObject(o, key, value);

	public void BulkUpdate(Dictionary<string, object> entityPayload,
		string whereConditionKey = null, string selectConstraintKey = null) =>
		innerDbAccess.BulkUpdate(entityPayload, whereConditionKey, selectConstraintKey);

	public void BulkUpdate(Dictionary<string, Dictionary<string, object>> entityPayload,
		string whereConditionKey) =>
		innerDbAccess.BulkUpdate(entityPayload, whereConditionKey);

	public void BulkInsert(List<string> columnNames, Dictionary<string, object> values,
		object tableName) =>
		innerDbAccess.BulkInsert(columnNames, values, tableName);

	public void BulkInsert(List<Dictionary<string, object>> values) =>
		innerDbAccess.BulkInsert(values);

	public V ExecuteSingleCustomQuery<V>(string sqlQuery,
		Dictionary<string, object> parameters) =>
		innerDbAccess.ExecuteSingleCustomQuery<V>(sqlQuery, parameters);

	public Dictionary<string, object> ExecuteCustomQuery(string sqlQuery,
		Dictionary<string, object> parameters = null) =>
		innerDbAccess.ExecuteCustomQuery(sqlQuery, parameters);

	/// <summary>
	/// Reports the inner access's database type, which wrapping does not change.
	/// </summary>
	public CmtDbType GetCmtDbType() => innerDbAccess.GetCmtDbType();

	/// <summary>
	/// Returns the inner sequence without enumerating it, so any deferred work happens when the
	/// caller iterates.
	/// </summary>
	public IEnumerable<T> GetObjectsDeferred<T>(Dictionary<string, object> filter = null,
		Paging paging = null, bool guaranteedUniqueness = false, int totalCount = -1) where T : new() =>
		innerDbAccess.GetObjectsDeferred<T>(filter, paging, guaranteedUniqueness, totalCount);

	public IEnumerable<T> GetObjectsDeferred<T>(List<KeyValuePair<string, object>> filter,
		Paging paging = null, bool guaranteedUniqueness = false, int totalCount = -1)
		where T : new() =>
		innerDbAccess.GetObjectsDeferred<T>(filter, paging, guaranteedUniqueness, totalCount);

	public IEnumerable<T> GetObjectsDeferred<T>(List<DbConstraint> filter, Paging paging = null,
		bool guaranteedUniqueness = false, int totalCount = -1)
		where T : new() =>
		innerDbAccess.GetObjectsDeferred<T>(filter, paging, guaranteedUniqueness, totalCount);
}
