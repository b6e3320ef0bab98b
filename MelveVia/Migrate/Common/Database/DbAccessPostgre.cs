/*
 * Reads and writes one mapped PostgreSQL table, using the property map, table name and primary-key
 * names held in inherited fields. Writes that take dictionaries first turn each one into an
 * instance of the mapped type and then into normalized parameter values. The bulk paths send their
 * statements in chunks inside a single transaction. A keyed bulk update loads its rows into a
 * temporary table and then merges that table into the target. Reads build WHERE clauses with
 * numbered @valueN parameters whose values pass through timestamp normalization. Upserts and
 * insert-or-skip writes rely on ON CONFLICT against the normalized primary key.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common.Extensions;
using Dapper;
using NpgsqlTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MelveVia.Migrate.Common.Database;

/// <summary>
/// All SQL text is built from the inherited _tableName, _propertyInfoMap, _primaryKeyName and
/// _normalizedPrimaryKeyName, so every method acts on the single table the base class was set up
/// for.
/// </summary>
public class DbAccessPostgre : DbBase, IDbAccess
{
    /// <summary>
    /// Passing CmtDbType.Postgre sets the database type that later reaches
    /// BuildDbPropertyDefinition as _dbType.
    /// </summary>
    public DbAccessPostgre(string connectionString,
        string databaseName,
        Type type, bool inheritedMembers, bool ignoreCase = false) :
        base(CmtDbType.Postgre, connectionString, databaseName, type, inheritedMembers, ignoreCase)
    {
    }

    /// <summary>
    /// Creates multiple objects with the same values.
    /// </summary>
    /// <param name="defaultValuesObject">Object which holds the default values.</param>
    public void BulkInsert(List<string> ids, Dictionary<string, object> values, object defaultValuesObject)
    {
        ThrowIf.Argument.IsNull(defaultValuesObject, nameof(defaultValuesObject));
        ThrowIf.Argument.IsNull(values, nameof(values));
        ThrowIf.Argument.IsNull(ids, nameof(ids));

        var finalObjects = new List<Dictionary<string, object>>();
        // Despite its name, this set holds the columns that must not take defaults: the caller's
        // keys plus the primary key. Any property outside it falls back to defaultValuesObject.
        var defaultValues = new HashSet<string>(values.Keys) { _primaryKeyName };
        // The default object's values are looked up by property name in the loop below.
        var defaultValueMap = defaultValuesObject.AsDictionary();
        foreach (var id in ids)
        {
            var finalObject = new Dictionary<string, object>();

            // Example: ids ["a","b"], values {Status:1} and a default object with Status=0 and
            // Name="x" give two rows, {Id:"a",Status:1,Name:"x"} and {Id:"b",Status:1,Name:"x"}. A
            // property found in neither source is left out of the row.
            foreach (var info in _propertyInfoMap.Values)
            {
                // object has a primary key that gets used
                if (info.PropertyInfo.Name == _primaryKeyName)
                {
                    // The primary key always takes the id, even when values also holds a key with
                    // that name.
                    finalObject[info.PropertyInfo.Name] = id;
                    continue;
                }

                // object is not specified by the user, therefore we try
                // to use the default value
                if (!defaultValues.Contains(info.PropertyInfo.Name))
                {
                    // When the default object has no entry for the property, the column is omitted
                    // and NormalizeObject later turns it into null.
                    if (defaultValueMap.TryGetValue(info.PropertyInfo.Name, out var defaultValue))
                        finalObject[info.PropertyInfo.Name] = defaultValue;
                    continue;
                }

                // use the user defined values
                if (values.TryGetValue(info.PropertyInfo.Name, out var userValue))
                    finalObject[info.PropertyInfo.Name] = userValue;
            }

            finalObjects.Add(finalObject);
        }

        // The list overload does the normalization, chunking and transaction for these rows.
        BulkInsert(finalObjects);
    }


    public void BulkInsert(List<Dictionary<string, object>> objects)
    {
        ThrowIf.Argument.IsEmpty(objects, nameof(objects));

        // NormalizeObject turns each dictionary into a new instance of the mapped type and reads
        // it back. Every row therefore carries a value, possibly null, for every mapped property,
        // converted the way single saves convert them.
        var properties = objects.Select(NormalizeObject).ToList();
        if (properties.Count <= 0) return;

        // The column list comes from the first dictionary's keys only, so values under keys the
        // first row lacks are not written. allowUpdate true makes the statement an upsert on the
        // primary key.
        var query = CreateInsertQuery(objects.First().Keys.ToList(), null, true);
        using IDbConnection connection = GetConnection();
        using var transaction = connection.BeginTransaction();

        // Dapper runs the statement once for each element of an enumerable parameter, so each
        // Execute call writes up to 500 rows.
        foreach (var chunk in properties.ChunkItems(500))
        {
            connection.Execute(query, chunk, transaction);
        }

        // Commit happens only after every chunk has run. If an exception occurs earlier, the
        // transaction is disposed without a commit and none of the rows are kept.
        transaction.Commit();
    }


    public void BulkUpdate(Dictionary<string, object> valuesToSet, string? field = null, string? value = null)
    {
        // A null or empty set of values is a no-op rather than an error.
        if (valuesToSet == null || valuesToSet.Count == 0)
            return;

        var valuesToSetFinal = new Dictionary<string, object>();
        // Keys that are not mapped properties are dropped, and each remaining value is converted
        // with the same normalization used for inserts.
        foreach (var pair in valuesToSet)
        {
            if (_propertyInfoMap.ContainsKey(pair.Key))
                valuesToSetFinal[pair.Key] = NormalizeValue(pair.Value, pair.Key);
        }

        StringBuilder query = new StringBuilder();
        query.AppendLine($"UPDATE \"{_tableName}\" SET");
        // Example: {Status:2, Meta:…}, where Meta is a jsonb column, gives
        // "Status"=@Status,"Meta"=@Meta::jsonb.
        query.AppendLine(string.Join(",", valuesToSetFinal.Select(i => "\"" + i.Key + "\"=" + GetValueParameterReference(i.Key))));
        // The filter is applied only when both the field and the value are non-empty.
        if (!string.IsNullOrEmpty(@field) && !string.IsNullOrEmpty(value))
        {
            // Example: field "Folder" with value "Inbox" limits the update to rows where
            // "Folder"=@__filterValue, with the parameter bound to "Inbox".
            query.AppendLine($"WHERE \"{@field}\"=@__filterValue;");
            // The filter value goes in as its own parameter, so a new value for the same field is
            // kept.
            valuesToSetFinal["__filterValue"] = value;
        }
        else
        {
            // With no filter, the statement updates every row in the table.
            query.AppendLine(";");
        }

        using IDbConnection connection = GetConnection();
        // The same dictionary supplies both the SET values and, when present, the filter
        // parameter.
        connection.Execute(query.ToString(), valuesToSetFinal);
    }

    /// <summary>
    /// The outer keys are values of field and identify the target rows. Each inner dictionary holds
    /// the columns to change for that row.
    /// </summary>
    public void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field)
    {
        if (objects == null || objects.Count == 0)
            return;

        // holds the query that creates a temp table
        var tableName = "temp_table_" + Guid.NewGuid().ToString().Replace('-', '_');
        var tempTableQuery = string.Empty;
        var insertTempTableQuery = string.Empty;
        var updateQuery = string.Empty;
        // This statement runs inside the transaction, before the commit.
        var removeTempTableQuery = "DROP TABLE " + tableName + ";";
        var properties = new List<object>();

        // selects the column names from all objects
        var listOfColumns = objects.Values
            .SelectMany(i => i.Keys)
            .Distinct()
            .ToHashSet();

        // create the queries
        foreach (var obj in objects)
        {
            // The row is copied so that adding the match field does not change the caller's
            // dictionary.
            var parameters = new Dictionary<string, object>(obj.Value);
            // The outer key becomes the match value unless the row already sets field itself.
            if (!parameters.ContainsKey(field))
                parameters[field] = obj.Key;
            // The UPDATE is built once, on the first pass, before field is added to listOfColumns.
            // The SET list therefore covers only columns the rows carry, and includes the match
            // column only if some row supplies it.
            if (string.IsNullOrEmpty(updateQuery))
            {
                var update = new StringBuilder();
                update.AppendLine($"UPDATE \"{_tableName}\" AS target SET");
                update.AppendLine(string.Join(",",
                    listOfColumns.Select(i => $"\"{i}\"=COALESCE(temp.\"{i}\", target.\"{i}\")")));

                update.AppendLine($"FROM {tableName} AS temp");
                // Rows are matched on field, so only target rows with a staged match value change.
                update.AppendLine($"WHERE target.\"{field}\"= temp.\"{field}\";");
                updateQuery = update.ToString();
            }

            // make sure the field used to update is in the list
            if (!listOfColumns.Contains(field))
                listOfColumns.Add(field);

            // The temporary table definition and its insert statement are built once, from the
            // full column set, on the first pass.
            if (string.IsNullOrEmpty(tempTableQuery))
            {
                // Only columns that are mapped properties get a definition.
                // BuildDbPropertyDefinition produces each column's SQL type text.
                var columnDefinitions = _propertyInfoMap.Values
                    .Where(i => listOfColumns.Contains(i.PropertyInfo.Name))
                    .ToList();
                tempTableQuery = $"CREATE TEMP TABLE {tableName}("
                                 + string.Join(",",
                                     columnDefinitions.Select(i =>
                                         DbPropertyAccess.BuildDbPropertyDefinition(i, _dbType, tableName)))
                                 + ");";

                // allowUpdate false produces a plain INSERT with no ON CONFLICT clause.
                insertTempTableQuery = CreateInsertQuery(listOfColumns.ToList(), tableName, false);
            }

            // Each row becomes one parameter object with a key for every mapped column, holding
            // null where the row has no value.
            properties.Add(CreateInsertParameters(parameters, listOfColumns));
        }

        using IDbConnection connection = GetConnection();
        // Creating, filling, merging and dropping the temporary table all share one connection and
        // one transaction.
        using var transaction = connection.BeginTransaction();

        // create the temp table
        connection.Execute(tempTableQuery, null, transaction);

        // insert all items into the temp table
        const int updateChunkSize = 500;
        // As with BulkInsert, Dapper runs the insert once per element, 500 rows per call.
        foreach (var chunk in properties.ChunkItems(updateChunkSize))
        {
            connection.Execute(insertTempTableQuery, chunk, transaction);
        }

        // move everything from the temp database to our actual table
        connection.Execute(updateQuery, transaction);

        // remove the temp table
        connection.Execute(removeTempTableQuery, null, transaction);

        // commit this
        transaction.Commit();
    }


    /// <summary>
    /// Adds any missing columns (and their indexes) to the table.
    /// </summary>
    public void CheckSchema()
    {
        // Column names are read from information_schema for the public schema only, with the table
        // name matched exactly.
        var columns = GetColumnNames(_tableName);
        // No columns means the table was not found there, and no ALTER statements are attempted.
        if (columns.Count == 0)
            return;

        IDbTransaction? transaction = null;

        try
        {
            var queriesToRun = new List<string>();
            foreach (var propInfo in _propertyInfoMap.Values)
            {
                // skip columns that already exist
                if (columns.Exists(i =>
                    string.Compare(propInfo.PropertyInfo.Name, i,
                        StringComparison.InvariantCultureIgnoreCase) == 0))
                    continue;

                var property = DbPropertyAccess.BuildDbPropertyDefinition(propInfo, _dbType, _tableName);
                // Each missing property becomes one ADD clause, using the same definition text
                // that table creation would use.
                queriesToRun.Add($"ALTER TABLE \"{_tableName}\" ADD {property};"); // add a column

                if (propInfo.HasIndex)
                {
                    // Example: property Date on table Mail gives an index named "I_Date_Mail".
                    queriesToRun.Add(
                        $"CREATE INDEX \"I_{propInfo.PropertyInfo.Name}_{_tableName}\" ON \"{_tableName}\"(\"{propInfo.PropertyInfo.Name}\");"); // add an index
                }
            }

            // run all queries in a transaction
            if (queriesToRun.Count > 0)
            {
                using IDbConnection connection = GetConnection();
                // The transaction is stored in the outer variable so that the catch block can roll
                // it back.
                transaction = connection.BeginTransaction();
                foreach (var query in queriesToRun)
                    ExecuteCommand(connection, transaction, query, null);

                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            // rollback any changes
            if (transaction != null)
            {
                try
                {
                    // A failed rollback is swallowed so that the DatabaseException below still
                    // reports the original error.
                    transaction.Rollback();
                }
                catch (Exception)
                {
                    // Ignore
                }
            }

            // Only the original message text is carried into the new exception.
            throw new DatabaseException($"Unable to update schema. {ex.Message}");
        }
    }

    /// <summary>
    /// Returns the number of entries matching the specified constraints.
    /// </summary>
    /// <param name="constraints">Constraints used to limit the entries being counted.</param>
    /// <returns>The number of entries in the table with the specified constraints.</returns>
    public int Count(List<DbConstraint> constraints)
    {
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));

        // Example: one constraint {Name:"Folder", Operator:"=", Value:"x"} yields ` WHERE
        // "Folder"=@value1` with a single parameter.
        var buildSelectClause = BuildSelectClause(constraints, true);
        var query = buildSelectClause.query;
        // The parameter objects become a name/value dictionary, the form Dapper takes.
        var parameters = buildSelectClause.values.ToDictionary(i => i.ParameterName, i => i.Value);

        using IDbConnection connection = GetConnection();
        return connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM \"{_tableName}\" {query}", parameters);
    }

    public bool Delete(string value)
    {
        ThrowIf.Argument.IsEmpty(value, nameof(value));

        var query = $"DELETE FROM \"{_tableName}\" WHERE \"{_normalizedPrimaryKeyName}\"=@value";
        List<IDbDataParameter> values = new() { _typeHelper.GetParameter("@value", value) };
        // The result is true when the returned affected-row count is non-zero.
        return ExecuteCommand(query, values) != 0;
    }

    public bool Delete(List<DbConstraint> constraints)
    {
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));

        // construct the delete command
        var query = new StringBuilder();
        query.Append($"DELETE FROM \"{_tableName}\"");

        (string? selectClause, List<IDbDataParameter>? constraintParams) = BuildSelectClause(constraints, true);
        query.Append(selectClause);
        return ExecuteCommand(query.ToString(), constraintParams) != 0;
    }

    public Dictionary<string, object> ExecuteCustomQuery(string query,
        Dictionary<string, object>? parameters = null)
    {
        ThrowIf.Argument.IsEmpty(query, nameof(query));

        using IDbConnection connection = GetConnectionInternal();
        // SingleOrDefault yields null when there are no rows and throws when there is more than
        // one. Dapper's dynamic row can be cast to IDictionary to copy it.
        var result = connection.Query(query, parameters).SingleOrDefault();
        if (result != null)
            return ((IDictionary<string, object>)result).ToDictionary(i => i.Key, i => i.Value);

        // No row gives an empty dictionary, never null.
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Executes the query and returns a single value.
    /// </summary>
    public V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters)
    {
        ThrowIf.Argument.IsEmpty(query, nameof(query));
        // This method rejects an empty parameter dictionary, while GetObjectsByCustomQuery only
        // rejects null.
        ThrowIf.Argument.IsEmpty(parameters, nameof(parameters));

        using IDbConnection connection = GetConnectionInternal();
        // No row returns default(V), and more than one row throws.
        return connection.QuerySingleOrDefault<V>(query, parameters);
    }

    /// <summary>
    /// Determines whether the specified entry exists in the database.
    /// </summary>
    /// <param name="obj">The object that should be loaded.</param>
    /// <returns><c>true</c> if the entry exists; otherwise, <c>false</c>.</returns>
    public bool Exists(object obj)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        // Existence is decided by the object's primary-key value alone.
        return RowExists(obj);
    }

    public TableEntry[] GetAllEntries()
    {
        using IDbConnection connection = GetConnection();
        // Only the primary-key column is selected, which Dapper maps onto TableEntry.
        var query = $"""SELECT "{_normalizedPrimaryKeyName}" FROM "{_tableName}";""";

        var entries = connection.Query<TableEntry>(query);
        return entries.ToArray();
    }

    public TableEntry[] GetEntries(string name, string value)
    {
        ThrowIf.Argument.IsEmpty(name, nameof(name));
        ThrowIf.Argument.IsEmpty(value, nameof(value));

        TableEntry[] entries;
        using (IDbConnection connection = GetConnection())
        {
            // The filter and the sort use the same column, and the value is bound as @value.
            var query =
                $"""SELECT "{_normalizedPrimaryKeyName}" FROM "{_tableName}" WHERE "{name}"=@value ORDER BY "{name}" """;
            entries = [.. connection.Query<TableEntry>(query, new { value })];
        }

        return entries;
    }

    public TableEntry[] GetEntries(string name, string value, string name2, string value2)
    {
        ThrowIf.Argument.IsEmpty(name, nameof(name));
        ThrowIf.Argument.IsEmpty(name2, nameof(name2));

        // The template takes the primary key, the table and two column names in that order. The
        // values are bound as value1 and value2, and neither value is checked here.
        var query = string.Format(DbQueries.PostgreSql.GET_ENTRIES_BY_PARAMETERS_QUERY, _normalizedPrimaryKeyName, _tableName, name, name2);
        using IDbConnection connection = GetConnection();
        // Each returned id is wrapped in a TableEntry with only Id set.
        return connection.Query<string>(query, new { value1 = value, value2 })
            .Select(i => new TableEntry { Id = i })
            .ToArray();
    }

    /// <summary>
    /// Returns the ids and the value of the messageSize column (read into Size) of the rows where name equals value.
    /// </summary>
    public TableEntry[] GetEntries(string name, string messageSize, string value)
    {
        ThrowIf.Argument.IsEmpty(name, nameof(name));
        ThrowIf.Argument.IsEmpty(messageSize, nameof(messageSize));

        // The messageSize argument is a column name placed into the template's select list, not a
        // value.
        var query = string.Format(DbQueries.PostgreSql.GET_ENTRIES_QUERY, _normalizedPrimaryKeyName, messageSize, _tableName, name);
        using IDbConnection connection = GetConnection();
        // Dapper fills value tuples by column position, so the template must select the id first
        // and the size second.
        return connection.Query<(string Id, int Size)>(query, new { value })
            .Select(i => new TableEntry { Id = i.Id, Size = i.Size })
            .ToArray();
    }

    /// <summary>
    /// Deletes the rows whose primary key is one of ids and that match the constraints, batchSize ids a
    /// statement, all in one transaction.
    /// </summary>
    public void BulkDelete(IEnumerable<DbConstraint> constraints, IEnumerable<string> ids, int batchSize = 1000)
    {
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
        ThrowIf.Argument.IsEmpty(ids, nameof(ids));

        (string? whereClause, List<IDbDataParameter>? constraintParams) = BuildSelectClause(constraints, false);
        var query = $"DELETE FROM \"{_tableName}\" WHERE \"{_normalizedPrimaryKeyName}\" = ANY(@ids){whereClause}";

        using IDbConnection connection = GetConnection();
        using var transaction = connection.BeginTransaction();
        // Example: 2500 ids with a batchSize of 1000 run three DELETEs covering 1000, 1000 and 500
        // ids.
        foreach (var chunk in ids.ChunkItems(batchSize))
        {
            // The dictionary is rebuilt for each chunk because "ids" is replaced on every pass.
            var parameters = constraintParams.ToDictionary(i => i.ParameterName, i => i.Value);
            parameters["ids"] = chunk;
            connection.Execute(query, parameters, transaction);
        }

        // All chunks commit together, so a failure in any chunk leaves every row in place.
        transaction.Commit();
    }

    /// <summary>
    /// Checks whether any table of the public schema holds at least one row.
    /// </summary>
    public bool DoExistingTablesHaveData()
    {
        // RetryExecuter repeats the count query on failure. A null count is treated as 0, and any
        // positive total returns true.
        return RetryExecuter.Execute(() =>
        {
            using IDbConnection connection = GetConnection();
            return connection.ExecuteScalar<long?>(DbQueries.PostgreSql.TABLES_ROW_COUNT) ?? 0;
        }, "All Tables Row Count") > 0;
    }

    /// <summary>
    /// Returns the entries that match the specified name/value constraints.
    /// </summary>
    /// <param name="constraints">Name/value constraints used to limit the entries.</param>
    /// <param name="distinct">if set to <c>true</c> only distinct values will be returned.</param>
    /// <returns>An array of <see cref="TableEntry" /> objects.</returns>
    public TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct)
    {
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));


        var query = new StringBuilder();
        // DISTINCT applies to the primary-key column only.
        query.AppendFormat("SELECT {0} \"{1}\" FROM \"{2}\"", distinct ? "DISTINCT" : string.Empty,
            _normalizedPrimaryKeyName, _tableName);
        // Each constraint key is used both as the column name and as the parameter name. Example:
        // {Folder:"x", Read:false} gives WHERE "Folder"=@Folder AND "Read"=@Read. Keys here are
        // not checked against the property map.
        var property = "WHERE " + string.Join(" AND ",
            constraints.Keys.Select((i, n) => "\"" + i + "\"=@" + i));
        query.AppendLine(property);

        using IDbConnection connection = GetConnection();
        // Values pass through timestamp normalization before binding, as in every constraint path
        // in this class.
        return connection.Query<string>(query.ToString(),
                constraints.Select(i => new KeyValuePair<string, object>(i.Key, NormalizePostgreTimestampValue(i.Value, i.Key)))
                    .ToDictionary(i => i.Key, i => i.Value))
            .Select(i => new TableEntry
            {
                Id = i
            })
            .ToArray();
    }


    /// <summary>
    ///     Returns the entries that match the specified name/value constraints ordered by the specified field.
    /// </summary>
    /// <param name="constraints">Name/value constraints used to limit the entries.</param>
    /// <param name="orderBy">The field to order the entries by.</param>
    /// <returns>An array of <see cref="TableEntry" /> objects.</returns>
    public TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy)
    {
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
        ThrowIf.Argument.IsEmpty(orderBy, nameof(orderBy));

        var query = new StringBuilder();
        query.AppendFormat("SELECT \"{0}\" FROM \"{1}\"", _normalizedPrimaryKeyName, _tableName);
        // Constraint keys that are not mapped properties are dropped before the WHERE clause is
        // built.
        Dictionary<string, object> filteredConstraints = constraints
            .Where(i => _propertyInfoMap.ContainsKey(i.Key)).ToDictionary(i => i.Key, i => i.Value);
        var property = "WHERE " + string.Join(" AND ",
            filteredConstraints.Keys.Select((i, n) => "\"" + i + "\"=@" + i));
        query.AppendLine(property);
        // orderBy is quoted as a column identifier with no direction, so the database default
        // ascending order applies.
        query.AppendFormat(" ORDER BY \"{0}\"", orderBy);

        using IDbConnection connection = GetConnection();
        var normalizedParameters = filteredConstraints.ToDictionary(i => i.Key, i => NormalizePostgreTimestampValue(i.Value, i.Key));
        return connection
            .Query<TableEntry>(query.ToString(), normalizedParameters)
            .ToArray();
    }

    /// <summary>
    /// Returns the entries that match the specified name/value constraints ordered by the specified field.
    /// </summary>
    /// <param name="constraints">Name/value constraints used to limit the entries.</param>
    /// <param name="sortColumns">The columns to order the entries by.</param>
    /// <returns>An array of <see cref="TableEntry" /> objects.</returns>
    public TableEntry[] GetEntriesOrdered<TO>(Dictionary<string, object> constraints,
        List<SortColumn> sortColumns)
    {
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
        var query = new StringBuilder();
        query.AppendFormat("SELECT \"{0}\" FROM \"{1}\"", _normalizedPrimaryKeyName, _tableName);
        Dictionary<string, object> filteredConstraints = constraints
            .Where(i => _propertyInfoMap.ContainsKey(i.Key)).ToDictionary(i => i.Key, i => i.Value);
        var property = "WHERE " + string.Join(" AND ",
            filteredConstraints.Keys.Select((i, n) => "\"" + i + "\"=@" + i));
        query.AppendLine(property);

        if (sortColumns != null && sortColumns.Count > 0)
        {
            // Unmapped sort columns are dropped. Each remaining column is followed by its
            // SortDirection text exactly as given.
            var sortData = sortColumns.Where(i => _propertyInfoMap.ContainsKey(i.ColumnName))
                .Select(i => $"\"{i.ColumnName}\" {i.SortDirection}").ToList();
            if (sortData.Any())
            {
                query.AppendFormat(" ORDER BY {0}", string.Join(",", sortData));
            }
        }

        using IDbConnection connection = GetConnection();
        var normalizedParameters = filteredConstraints.ToDictionary(i => i.Key, i => NormalizePostgreTimestampValue(i.Value, i.Key));
        return connection
            .Query<TableEntry>(query.ToString(), normalizedParameters)
            .ToArray();
    }


    public List<T> GetObjects<T>(Dictionary<string, object>? constraints = null, Paging? paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where T : new()
    {
        // A null dictionary means no constraints, so every row is returned.
        if (constraints == null)
            return GetObjects<T>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

        // Each key/value pair becomes a DbConstraint with only Name and Value set.
        IEnumerable<DbConstraint> finalConstraints = constraints.Keys.Select(i => new DbConstraint
        {
            Name = i,
            Value = constraints[i]
        });
        return GetObjects<T>(finalConstraints.ToList(), paging, useOrOperator, commandTimeout);
    }

    public List<T> GetObjects<T>(List<KeyValuePair<string, object>>? constraints, Paging? paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where T : new()
    {
        // As in the dictionary overload, null means no filtering.
        if (constraints == null)
            return GetObjects<T>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

        List<DbConstraint> constraints2 = new();
        foreach (KeyValuePair<string, object> valuePair in constraints)
            constraints2.Add(new DbConstraint { Name = valuePair.Key, Value = valuePair.Value });

        return GetObjects<T>(constraints2, paging, useOrOperator, commandTimeout);
    }

    public List<T> GetObjects<T>(List<DbConstraint> constraints, Paging? paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where T : new()
    {
        ThrowIf.Argument.IsNull(constraints, nameof(constraints));

        // ToList runs inside the retry, so the whole read completes or is retried from the start.
        // Callers never receive a partly enumerated list.
        return RetryExecuter.Execute(
            () => GetObjectsDeferred<T>(constraints, paging, useOrOperator, commandTimeout).ToList(),
            "Database get objects", null, false);
    }

    /// <summary>
    /// Executes a specified query and returns the objects.
    /// </summary>
    /// <typeparam name="TO"></typeparam>
    /// <param name="query">The SQL query to run.</param>
    /// <param name="parameters">The parameters to use in the query.</param>
    /// <returns>A list of the objects returned as a result of the query.</returns>
    public List<TO> GetObjectsByCustomQuery<TO>(string query,
        Dictionary<string, object> parameters) where TO : new()
    {
        ThrowIf.Argument.IsEmpty(query, nameof(query));
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        using IDbConnection connection = GetConnectionInternal();
        // Dapper maps result columns onto TO by name, and the parameter dictionary is passed as
        // given.
        return connection.Query<TO>(query, parameters).ToList();
    }

    public IEnumerable<T> GetObjectsDeferred<T>(Dictionary<string, object>? constraints = null,
        Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new()
    {
        // A null dictionary is treated as an empty constraint list.
        if (constraints == null)
            return GetObjectsDeferred<T>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

        IEnumerable<DbConstraint> finalConstraints = constraints.Keys.Select(i => new DbConstraint
        {
            Name = i,
            Value = constraints[i]
        });
        return GetObjectsDeferred<T>(finalConstraints.ToList(), paging, useOrOperator, -1);
    }

    public IEnumerable<T> GetObjectsDeferred<T>(List<KeyValuePair<string, object>>? constraints,
        Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where T : new()
    {
        if (constraints == null)
            return GetObjectsDeferred<T>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

        List<DbConstraint> constraints2 = new();
        foreach (KeyValuePair<string, object> valuePair in constraints)
            constraints2.Add(new DbConstraint { Name = valuePair.Key, Value = valuePair.Value });

        return GetObjectsDeferred<T>(constraints2, paging, useOrOperator, -1);
    }

    #region GetObjectsDeferred

    /// <summary>
    /// This is an iterator, so nothing runs when it is called, not even the null check. The
    /// connection, command and reader stay open until enumeration ends or the enumerator is
    /// disposed.
    /// </summary>
    public IEnumerable<T> GetObjectsDeferred<T>(List<DbConstraint> constraints, Paging? paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where T : new()
    {
        ThrowIf.Argument.IsNull(constraints, nameof(constraints));

        // build the SQL query
        List<IDbDataParameter> constraintParams = new();
        var query = new StringBuilder();
        query.Append(string.Format("SELECT * FROM \"{0}\"", _tableName));
        if (constraints.Count > 0)
        {
            query.Append(" WHERE ");
            string @operator = string.Empty;
            // Parameters are numbered from 1 in constraint order. Example: Folder="x" and
            // Read=false with AND give `WHERE "Folder"=@value1 AND "Read"=@value2`.
            var sequence = 1;
            foreach (DbConstraint constraint in constraints)
            {
                query.Append(@operator);
                query.Append(string.Format("\"{0}\"{1}@value{2}", constraint.Name, constraint.Operator, sequence));
                // The connector is written before every constraint except the first, and
                // useOrOperator switches all of them to OR.
                @operator = useOrOperator ? " OR " : " AND ";
                constraintParams.Add(_typeHelper.GetParameter(string.Format("@value{0}", sequence),
                    NormalizePostgreTimestampValue(constraint.Value, constraint.Name)));
                sequence++;
            }
        }

        // sort the data
        if (paging != null && paging.SortColumns.Any())
        {
            query.Append(" ORDER BY ");

            // use the sort direction of each column
            for (var n = 0; n < paging.SortColumns.Count; n++)
            {
                constraintParams.Add(_typeHelper.GetParameter($"@sortedColumn{n}", paging.SortColumns[n].ColumnName));

                var properties =
                    typeof(T).GetProperties().Where(i =>
                    {
                        // Properties carrying NotPersistableAttribute are left out, and properties
                        // without attributes are kept.
                        if (i.CustomAttributes.Any())
                        {
                            return i.CustomAttributes.All(s => s.AttributeType != typeof(NotPersistableAttribute));
                        }

                        return true;
                    }).ToArray();
                for (var n2 = 0; n2 < properties.Length; n2++)
                {
                    // Example: T with Id and Date, sorted by Date DESC, gives `CASE WHEN
                    // @sortedColumn0 = 'Id' THEN "Id" END DESC, CASE WHEN @sortedColumn0 = 'Date'
                    // THEN "Date" END DESC`. Only the Date expression is non-null, so rows order
                    // by Date.
                    query.AppendFormat("CASE WHEN @sortedColumn{2} = '{0}' THEN \"{0}\" END {1}", properties[n2].Name,
                        paging.SortColumns[n].SortDirection, n);
                    if (n2 + 1 < properties.Length)
                        query.Append(", ");
                }


                if (n + 1 < paging.SortColumns.Count)
                {
                    query.Append(", ");
                }
            }
        }

        // limit the output
        if (paging?.PageSize != null && paging.PageNumber != null)
        {
            query.Append(" LIMIT @pageSize OFFSET @skip");
            constraintParams.Add(_typeHelper.GetParameter("@pageSize", paging.PageSize));
            constraintParams.Add(_typeHelper.GetParameter("@skip", paging.PageSize * paging.PageNumber));
        }

        // run the query
        using var connection = GetConnection();
        using var command = _typeHelper.GetCommand();
        try
        {
            command.Connection = connection;
            command.CommandText = query.ToString();
            if (commandTimeout != -1)
                command.CommandTimeout = 1200;

            foreach (IDbDataParameter parameter in constraintParams)
                command.Parameters.Add(parameter);

            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Each row fills a new T through SetRowValues and is yielded immediately, so
                // callers can stream large results.
                T obj = new();
                SetRowValues(obj, reader);
                yield return obj;
            }

            reader.Close();
        }
        finally
        {
            // The finally block detaches the parameters from the command even when reading throws
            // or enumeration stops early.
            command.Parameters.Clear();
        }
    }

    #endregion

    public PartialMailEntry? GetPartialMailEntry(string id)
    {
        ThrowIf.Argument.IsEmpty(id, nameof(id));

        // This reads the InternalMailMessage table regardless of _tableName. The aliases make the
        // columns match PartialMailEntry's Subject and Date.
        var query =
            @"SELECT ""Id"", ""InternalSubject"" AS ""Subject"", ""InternalDate"" AS ""Date"" FROM ""InternalMailMessage"" WHERE ""Id""=@value;";
        using IDbConnection connection = GetConnectionInternal();
        var mail = connection.Query<PartialMailEntry>(query, new { value = id });
        // The result is null when no mail has this id.
        return mail.SingleOrDefault();
    }

    /// <summary>
    /// Increments the specified object field by 1. If the row does not exists then it gets created.
    /// </summary>
    /// <param name="obj">The object that holds the primary key</param>
    /// <param name="name">The name of the field to increment</param>
    public void Increment(object obj, string name)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        ThrowIf.Argument.IsEmpty(name, nameof(name));
        // A single field is incremented by 1 through the dictionary overload.
        Increment(obj, new Dictionary<string, long> { { name, 1 } });
    }

    /// <summary>
    /// Performs an in-DB update (+) operation for each specified field/value.
    /// </summary>
    public void Increment(object obj, Dictionary<string, long>? values)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        ThrowIf.Argument.IsEmpty(values, nameof(values));
        // Parameters are built for every mapped property of obj, including its primary key.
        var parameters = GetParameterCollection(obj, "");
        StringBuilder query = new StringBuilder();
        foreach (IDbDataParameter param in parameters)
        {
            // Each field being incremented takes its step as its inserted value. Example:
            // {Count:1} on a missing row inserts Count=1, and on an existing row with Count=4 it
            // sets 5.
            if (values.ContainsKey(param.ParameterName))
                param.Value = values[param.ParameterName];
        }

        query.AppendLine($"INSERT INTO \"{_tableName}\"({string.Join(",", parameters.Select(i => "\"" + i.ParameterName + "\""))})");
        query.AppendLine($"VALUES({string.Join(",", parameters.Select(i => "@" + i.ParameterName))})");
        query.AppendLine($"ON CONFLICT(\"{_normalizedPrimaryKeyName}\")");
        // The step values are written into the SQL as literals, and each is added to the row's
        // current value through the table-qualified column.
        query.AppendLine($"DO UPDATE SET {string.Join(",", values.Select(i => $"\"{i.Key}\"= \"{_tableName}\".\"{i.Key}\" + {i.Value}"))};");

        using var connection = GetConnection();
        connection.Execute(query.ToString(),
            parameters.ToDictionary(i => i.ParameterName, i => i.Value));
    }


    public bool Load(object obj, string value)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        ThrowIf.Argument.IsEmpty(value, nameof(value));

        using IDbConnection connection = GetConnectionInternal();
        // A row is loaded by primary key into obj, and the result is true only when a row was
        // found.
        return Load(_normalizedPrimaryKeyName, value, obj, connection);
    }

    public object? LoadSingleValue(string name, object obj)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        ThrowIf.Argument.IsEmpty(name, nameof(name));

        // The read is retried as a whole. Each attempt opens its own connection and command.
        return RetryExecuter.Execute(() =>
        {
            using IDbConnection connection = GetConnectionInternal();
            var query = string.Format("SELECT \"{0}\" FROM \"{1}\" WHERE \"{2}\"=@constraint", name,
                _tableName, _normalizedPrimaryKeyName);
            using var command = _typeHelper.GetCommand();
            try
            {
                command.Connection = connection;
                command.CommandText = query;
                // The primary-key value is read from obj and bound under the name "constraint".
                command.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));
                using var reader = command.ExecuteReader();
                object? value = null;
                // Only the first column of the first row is read, and no row gives null. A NULL
                // column comes back as DBNull.Value instead.
                if (reader.Read()) value = reader[0];

                reader.Close();
                return value;
            }
            finally
            {
                command.Parameters.Clear();
            }
        }, "Database load single value", null, false);
    }

    /// <summary>
    /// Drops the current table and recreates it.
    /// </summary>
    public void Recreate()
    {
        // drop the current table
        if (Exists())
        {
            // InvariantCulture keeps the formatting of the statement independent of the current
            // culture.
            var query = string.Format(CultureInfo.InvariantCulture, "DROP TABLE IF EXISTS \"{0}\";", _tableName);
            ExecuteCommand(query, new List<IDbDataParameter>());
        }

        // create the table
        EnsureTable();
    }

    /// <summary>
    /// Saves the specified object.
    /// </summary>
    /// <param name="obj">The object to save.</param>
    /// <param name="connection">An optional connection to use.</param>
    /// <returns><c>true</c> if a row was written; otherwise, <c>false</c>.</returns>
    public bool Save(object obj, IDbConnection? connection = null)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        // allowUpdate false uses insert-or-skip: an existing row with the same key is left
        // unchanged and the method returns false.
        return Save(obj, false, connection);
    }

    public bool Save(object obj, bool allowUpdate, IDbConnection? connection = null)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        List<IDbDataParameter> parameters = GetParameterCollection(obj, "");


        var query = string.Empty;
        // replace
        if (allowUpdate)
        {
            var propertyNames = parameters.Select(i => i.ParameterName).ToList();
            // allowUpdate true upserts, so the saved values replace the existing row's values on
            // key conflict.
            query = CreateInsertQuery(propertyNames, null, true);
        }
        else
        {
            var propertyNames = parameters.Select(i => i.ParameterName).ToList();
            query = CreateInsertIgnoreQuery(propertyNames, null);
        }

        // The result is true when the command reports at least one affected row.
        return ExecuteCommand(query, parameters, connection) > 0;
    }

    public void SaveSingleObject(object obj, Dictionary<string, object> values)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        ThrowIf.Argument.IsEmpty(values, nameof(values));
        // The primary key is taken from obj first. A values entry with the same name is skipped,
        // so obj's key always wins.
        List<IDbDataParameter> parameters = new() { GetParameter(_normalizedPrimaryKeyName, _normalizedPrimaryKeyName, obj) };
        foreach (KeyValuePair<string, object> pair in values)
            if (!parameters.Exists(i => i.ParameterName == pair.Key))
                parameters.Add(GetParameterWithValue(pair.Key, pair.Key, pair.Value, true));

        // This upserts only these columns. Example: {Status:2} inserts Id and Status, or on
        // conflict updates only Status.
        var query = CreateInsertQuery(parameters.Select(i => i.ParameterName).ToList(), null, true);
        ExecuteCommand(query, parameters);
    }

    public void SaveSingleObject(object obj, string name, object value)
    {
        ThrowIf.Argument.IsNull(obj, nameof(obj));
        ThrowIf.Argument.IsEmpty(name, nameof(name));
        // A null value is rejected here. To store null, the dictionary overload is needed.
        ThrowIf.Argument.IsNull(value, nameof(value));
        SaveSingleObject(obj, new Dictionary<string, object> { { name, value } });
    }

    private (string query, List<IDbDataParameter> values) BuildSelectClause(IEnumerable<DbConstraint>? constraints,
        bool whereClause)
    {
        var selectClause = new StringBuilder();
        var constraintParams = new List<IDbDataParameter>();

        // specify name/value constraints, if any
        if (constraints != null)
        {
            // whereClause picks the first connector, " WHERE " for a standalone clause or " AND "
            // to extend an existing one. Later constraints always use AND.
            var @operator = whereClause ? " WHERE " : " AND ";
            var sequence = 1;
            foreach (DbConstraint constraint in constraints)
            {
                selectClause.Append(@operator);
                selectClause.AppendFormat("\"{0}\"{1}@value{2}", constraint.Name, constraint.Operator,
                    sequence);
                @operator = " AND ";
                // Parameter names carry the "@" prefix and match the @valueN placeholders written
                // above.
                constraintParams.Add(_typeHelper.GetParameter($"@value{sequence}",
                    NormalizePostgreTimestampValue(constraint.Value, constraint.Name)));
                sequence++;
            }
        }

        // return the select clause
        return (selectClause.ToString(), constraintParams);
    }

    private string CreateInsertQuery(IList<string> columnNames, string? tableName, bool allowUpdate)
    {
        if (string.IsNullOrEmpty(tableName))
        {
            tableName = _tableName;
        }

        // Requested names are matched against the property map ignoring case. The query uses the
        // map's spelling and order, and drops names that are not mapped.
        List<string> columns =
            _propertyInfoMap.Keys.Where(key => columnNames.Any(name => string.Compare(name, key, StringComparison.InvariantCultureIgnoreCase) == 0))
                .ToList();
        StringBuilder queryBuilder = new();
        queryBuilder.AppendLine($"INSERT INTO \"{tableName}\"({string.Join(",", columns.Select(i => "\"" + i + "\""))})");
        // Jsonb columns get a ::jsonb cast on their placeholder, while other columns use plain
        // @name.
        queryBuilder.AppendLine($"VALUES({string.Join(",", columns.Select(column => GetValueParameterReference(column)))})");
        if (allowUpdate)
        {
            queryBuilder.AppendLine($"ON CONFLICT(\"{_normalizedPrimaryKeyName}\")");
            // The key is removed so it is not rewritten on conflict. Example: Id and Status give
            // DO UPDATE SET "Status"=EXCLUDED."Status", and Id alone gives DO NOTHING.
            columns.Remove(_normalizedPrimaryKeyName);
            if (columns.Count > 0)
            {
                queryBuilder.AppendLine(
                    $"DO UPDATE SET {string.Join(",", columns.Select(i => $"\"{i}\"=EXCLUDED.\"{i}\""))};");
            }
            else
            {
                queryBuilder.AppendLine("DO NOTHING");
            }
        }
        else
        {
            // Without allowUpdate there is no conflict handling, so a duplicate key makes the
            // insert fail.
            queryBuilder.AppendLine(";");
        }

        return queryBuilder.ToString();
    }


    private string GetValueParameterReference(string name)
    {
        CmtPropertyInfo propInfo;
        // The cast is added only for mapped properties whose PostgreSQL type is Jsonb.
        if (_propertyInfoMap.TryGetValue(name, out propInfo) && propInfo.PostgreType == NpgsqlDbType.Jsonb)
        {
            return "@" + name + "::jsonb";
        }

        return "@" + name;
    }

    private string CreateInsertIgnoreQuery(IList<string> columnNames, string? tableName)
    {
        if (string.IsNullOrEmpty(tableName))
        {
            tableName = _tableName;
        }

        List<string> columns =
            _propertyInfoMap.Keys.Where(key => columnNames.Any(name => string.Compare(name, key, StringComparison.InvariantCulture) == 0))
                .ToList();
        StringBuilder queryBuilder = new();
        queryBuilder.AppendLine($"INSERT INTO \"{tableName}\"({string.Join(",", columns.Select(column => "\"" + column + "\""))})");
        queryBuilder.AppendLine($"VALUES({string.Join(",", columns.Select(column => "@" + column))})");
        // On a key conflict nothing is written, and the affected-row count is 0.
        queryBuilder.AppendLine($"ON CONFLICT(\"{_normalizedPrimaryKeyName}\")");
        queryBuilder.AppendLine("DO NOTHING;");
        return queryBuilder.ToString();
    }

    private V? QuerySingleValue<V>(string query)
    {
        using IDbConnection connection = GetConnection();
        // No row gives default(V), and more than one row throws.
        return connection.Query<V>(query).SingleOrDefault();
    }

    private bool RowExists(object obj)
    {
        // The parameter is named after the key column, matching the name GetParameter gives it
        // below.
        var query =
            $"SELECT 1 FROM \"{_tableName}\" WHERE \"{_normalizedPrimaryKeyName}\"=@{_normalizedPrimaryKeyName};";
        var value = GetParameter(_normalizedPrimaryKeyName, _normalizedPrimaryKeyName, obj);
        var values = new Dictionary<string, object?> { { value.ParameterName, value.Value } };

        using IDbConnection connection = GetConnection();
        // With no row the scalar is null, which Dapper returns as false.
        return connection.ExecuteScalar<bool>(query, values);
    }

    private object? CreateObject(Dictionary<string, object?> values)
    {
        PropertyInfo propertyInfo;
        // The instance is of the mapped type, not of the dictionary's origin, so only its
        // properties can hold values.
        var obj = Activator.CreateInstance(_type);
        foreach (KeyValuePair<string, object?> pair in values)
        {
            // Lookup is by exact property name, and keys without a matching property are ignored.
            propertyInfo = _type.GetProperty(pair.Key);
            if (propertyInfo != null)
                if (propertyInfo.PropertyType.IsEnum && pair.Value != null && pair.Value is string)
                {
                    // A string bound for an enum property is parsed by member name. Other values
                    // are assigned as they are, and SetValue throws if the type does not fit.
                    var val = Enum.Parse(propertyInfo.PropertyType, pair.Value.ToString());
                    propertyInfo.SetValue(obj, val);
                }
                else
                {
                    propertyInfo.SetValue(obj, pair.Value);
                }
        }

        return obj;
    }

    private IDictionary<string, object?> GetNormalizedValues(object obj)
    {
        var result = new Dictionary<string, object?>();
        string? name;
        // Every mapped property is read, so each result has the same full key set whatever the
        // source held.
        foreach (KeyValuePair<string, CmtPropertyInfo> pair in _propertyInfoMap)
        {
            var value = pair.Value.PropertyInfo.GetValue(obj);
            name = pair.Value.PropertyInfo.Name;
            result[name] = NormalizeValue(value, name);
        }

        return result;
    }

    private object? NormalizeValue(object? value, string name)
    {
        // Null stays null, and anything else takes the value produced by GetParameterWithValue for
        // that column.
        return value != null ? GetParameterWithValue(name, name, value, true)?.Value : null;
    }

    private bool Load(string name, string value, object obj, IDbConnection connection)
    {
        // The column name is quoted as an identifier, and the value is bound as @value in
        // LoadFromQuery.
        var query =
            $"SELECT * FROM {"\"" + _tableName + "\""} WHERE {"\"" + name + "\""}=@value";
        return LoadFromQuery(value, obj, connection, query);
    }

    private bool LoadFromQuery(string value, object obj, IDbConnection connection, string query)
    {
        var found = false;
        using (IDbCommand command = _typeHelper.GetCommand())
        {
            try
            {
                command.Connection = connection;
                command.CommandText = query;
                command.Parameters.Add(_typeHelper.GetParameter("@value", value));
                using IDataReader reader = command.ExecuteReader();
                // Only the first row is applied to obj, and any further rows are ignored.
                if (reader.Read())
                {
                    found = true;
                    SetRowValues(obj, reader);
                }

                reader.Close();
            }
            finally
            {
                command.Parameters.Clear();
            }
        }

        return found;
    }

    private List<string> GetColumnNames(string tableName)
    {
        using IDbConnection connection = GetConnectionInternal();
        // Only columns of the public schema are listed, matching CheckSchema's comparison.
        var properties = connection.Query<string>(
            "SELECT column_name FROM information_schema.columns WHERE table_schema = 'public' AND table_name = @tableName;",
            new { tableName });
        return properties.ToList();
    }

    private IDictionary<string, object?> NormalizeObject(Dictionary<string, object> values)
    {
        // The dictionary is turned into a typed object and back, applying enum parsing and value
        // normalization.
        return GetNormalizedValues(CreateObject(values));
    }

    private IDictionary<string, object?> CreateInsertParameters(Dictionary<string, object> values, HashSet<string> columns)
    {
        var result = new Dictionary<string, object?>();
        foreach (var column in columns)
        {
            // Columns that are not mapped properties are skipped, matching the temporary table
            // definition, which has no such columns.
            if (!_propertyInfoMap.TryGetValue(column, out var propInfo))
                continue;

            var name = propInfo.PropertyInfo.Name;
            // A missing value becomes null, which the merge's COALESCE turns into keeping the
            // target's current value.
            result[name] = values.TryGetValue(column, out var value) ? NormalizeValue(value, name) : null;
        }

        return result;
    }
}
