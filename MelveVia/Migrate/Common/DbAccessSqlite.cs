/*
 * Stores and queries rows of one mapped object type in SQLite. It builds SQL text from shared
 * fields such as _tableName, _normalizedPrimaryKeyName and _propertyInfoMap, and binds values
 * through _typeHelper parameters. Writes use INSERT OR REPLACE or UPDATE keyed on the primary key,
 * often after an EntryExists check. Reads return either bare key ids as TableEntry or new objects
 * filled by SetRowValues. Most reads run inside RetryExecuter.Execute, where a generic SQLite
 * error calls EnsureTable and a missing-table error is rethrown as
 * ImmediateRetryIgnoreErrorException. Filters come from the GetWhere overloads, and CheckSchema
 * adds missing columns and indexes in one transaction.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MelveVia.Migrate.Common.Database;
using System.Data.SQLite;

namespace MelveVia.Migrate.Common
{
    public partial class DbAccessSqlite : DbBase, IDbAccess
    {
        #region Constructors

        /// <summary>
        /// Passes CmtDbType.Sqlite and every argument straight to DbBase; the constructor body
        /// itself does nothing further.
        /// </summary>
        public DbAccessSqlite(string connectionString, string databaseName, Type type, bool inheritedMembers,
                              bool ignoreCase = false)
            : base(CmtDbType.Sqlite, connectionString, databaseName, type, inheritedMembers, ignoreCase)
        {
        }

        #endregion


        #region Extensibility
        /// <summary>
        /// Resolves the database file from the connection string: the "Data Source" entry is looked
        /// up in _connectionStringHelper and handed to GetSqliteDataSourceFileLocation.
        /// </summary>
        public string? GetFilePath()
        {
            if (!_connectionStringHelper.TryGetValue("Data Source", out string? filePath))
            {
                // A connection string with no "Data Source" entry gives null rather than an
                // exception, so callers must handle a missing path.
                return null;
            }

            return GetSqliteDataSourceFileLocation(filePath);
        }

        #endregion

        #region Save, update and insert
        #region Save entries by key-value pairs

        /// <summary>
        /// Checks whether an object exists in the database
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Exists(object obj)
        {
            // Existence is decided by the primary key alone: EntryExists reads the key value from
            // obj and checks whether any row carries it, ignoring every other property.
            return EntryExists(obj);
        }

        /// <summary>
        /// Inserts an object in the database if it does not exist yet
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="connection"></param>
        /// <returns>True if the operation succeeded. False otherwise</returns>
        public bool Save(object obj, IDbConnection? connection = null)
        {
            // Delegates with allowUpdate set to false, so a row that already has the same key is
            // left unchanged and the call returns false without writing.
            return Save(obj, false, connection);
        }

        /// <summary>
        /// Saves an object by name and value to the database
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SaveSingleObject(object obj, string name, object value)
        {
            // Wraps the single pair in a one-entry dictionary, so the dictionary overload's rules
            // apply: when no row with obj's key exists, the whole object is inserted and
            // name/value play no part.
            SaveSingleObject(obj, new Dictionary<string, object> { { name, value } });
        }

        /// <summary>
        /// Inserts an object in the database
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="allowUpdate">Set to true to update the entry in the database if it already exists (upsert)</param>
        /// <param name="connection"></param>
        /// <returns>True if the operation succeeded. False otherwise</returns>
        public bool Save(object obj, bool allowUpdate, IDbConnection? connection = null)
        {
            // Parameters are built from obj before the existence check, so the same list feeds the
            // INSERT; the column list below is taken from their names.
            List<IDbDataParameter> parameters = GetParameterCollection(obj);
            // With allowUpdate true the || short-circuits and Exists is never queried, so an
            // upsert costs a single statement; with false, an existing key makes the method return
            // false.
            if (allowUpdate || !Exists(obj))
            {
                // Null properties get no parameter, so only the columns that have one are written.
                List<string> columns = parameters.Select(i => i.ParameterName).ToList();
                // GetColumns is called twice on the same name list, once plain and once with the
                // "@" prefix, so column i always lines up with placeholder i and the parameter
                // named after it.
                string command = $"INSERT OR REPLACE INTO {_tableName} ({GetColumns(columns)}) VALUES ({GetColumns(columns, "@")})";
                ExecuteCommand(command, parameters, connection);
                // True only means the statement was sent without throwing; the result of
                // ExecuteCommand is not inspected here.
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Inserts or updates an object in the database. This method takes the name-pair values
        /// and only updates the columns associated with those entries
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="values"></param>
        public void SaveSingleObject(object obj, Dictionary<string, object> values)
        {
            StringBuilder updateCommand = new StringBuilder();

            // Only an existing row gets the partial UPDATE; when no row has obj's key, the whole
            // object is inserted from its own properties and the values dictionary is not read at
            // all.
            if (!Exists(obj))
            {
                Save(obj, false);
                return;
            }
            else
            {
                updateCommand.Append($"UPDATE {_tableName} SET ");

                List<IDbDataParameter> parameters = new List<IDbDataParameter>();
                // ProcessConstraints numbers its placeholders from zero and returns how many it
                // wrote, so the key takes the next free index. Example: values {A, B} gives
                // A=@constraint0, B=@constraint1 and the key becomes @constraint2.
                int count = ProcessConstraints(values, updateCommand, parameters, includeLeadingComma: false);

                // The row is chosen by the key value read from obj, not from values, so an entry
                // in values that names the key column changes that column but not which row is
                // matched.
                updateCommand.AppendFormat($" WHERE {_normalizedPrimaryKeyName} = @constraint{count}");
                // The parameter name constraintN matches the placeholder written just above, using
                // the count returned from ProcessConstraints.
                parameters.Add(GetParameter(_normalizedPrimaryKeyName, string.Format("constraint{0}", count), obj));

                // No connection is passed, so the UPDATE runs on whatever connection
                // ExecuteCommand opens for itself.
                ExecuteCommand(updateCommand.ToString(), parameters);
            }
        }

        private int ProcessConstraints(Dictionary<string, object> values, StringBuilder command, List<IDbDataParameter> parameters, bool includeLeadingComma)
        {
            int count = 0;
            if (values != null)
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    if (includeLeadingComma) command.Append(',');
                    else if (count > 0) command.Append(',');
                    // Keys are placed into the SQL text as column names; only the values are bound
                    // as parameters.
                    command.AppendFormat(" {0}=@constraint{1} ", value.Key, count);
                    parameters.Add(GetParameterWithValue(value.Key, string.Format("constraint{0}", count), value.Value, true));
                    count++;
                }
            }
            // The count doubles as the next unused placeholder index for the caller.
            return count;
        }

        /// <summary>
        /// Increment a value in an object in the database
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="values"></param>
        public void Increment(object obj, Dictionary<string, long> values)
        {
            StringBuilder updateCommand = new StringBuilder();

            // As with SaveSingleObject, a missing row is inserted from obj with no increment
            // applied; only an existing row gets column = column + n.
            if (!Exists(obj))
            {
                Save(obj, false);
                return;
            }
            else
            {
                updateCommand.Append($"UPDATE {_tableName} SET ");

                List<IDbDataParameter> parameters = new List<IDbDataParameter>();
                // Increments are written as literal numbers, so the key is the only bound
                // parameter, which is why it uses the plain name @constraint with no index.
                ProcessIncrementConstraints(values, updateCommand);

                updateCommand.AppendFormat($" WHERE {_normalizedPrimaryKeyName} = @constraint");
                // The key value is read from obj under the parameter name "constraint", matching
                // the placeholder above.
                parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));

                ExecuteCommand(updateCommand.ToString(), parameters);
            }
        }

        /// <summary>
        /// Increment a value in an object in the database
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        public void Increment(object obj, string name)
        {
            // Convenience form that adds exactly 1 to one column, through the dictionary
            // overload's insert-or-update rules.
            Increment(obj, new Dictionary<string, long> { { name, 1 } });
        }

        /// <summary>
        /// Writes one " col = col + n" term per entry, commas between them. Example: {A: 5, B: -3}
        /// gives " A = A + 5, B = B + -3", and SQLite reads the second as a subtraction. count only
        /// decides where commas go; a null dictionary appends nothing.
        /// </summary>
        private void ProcessIncrementConstraints(Dictionary<string, long> values, StringBuilder updateCommand)
        {
            int count;

            count = 0;
            if (values != null)
            {
                foreach (KeyValuePair<string, long> value in values)
                {
                    if (count > 0) updateCommand.Append(',');
                    updateCommand.AppendFormat(" {0} = {0} + {1}", value.Key, value.Value);
                    count++;
                }
            }
        }

        /// <summary>
        /// Runs SELECT 1 against the key column on a fresh connection; the parameter is named after
        /// the key column so it matches the @{1} placeholder in the query.
        /// </summary>
        private bool EntryExists(object obj)
        {
            string query = string.Format("SELECT 1 from {0} WHERE {1}=@{1}", _tableName, _normalizedPrimaryKeyName);
            using IDbConnection conn = GetConnection();
            using IDbCommand cmd = _typeHelper.GetCommand(conn, query, null);
            try
            {
                // GetParameter reads the key value from obj, so obj must carry the mapped key
                // property.
                cmd.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, _normalizedPrimaryKeyName, obj));
                return HasRows(cmd);
            }
            finally
            {
                // Parameters are cleared in finally so the command is emptied even when HasRows
                // throws.
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Executes the reader inside RetryExecuter.Execute and returns true as soon as one row is
        /// read, false for none. The same command, with its parameters, is reused on every attempt.
        /// </summary>
        private bool HasRows(IDbCommand cmd)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using IDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        reader.Close();
                        return true;
                    }
                    reader.Close();
                    return false;
                }
                catch (SQLiteException sex)
                {
                    // Only the generic SQLiteErrorCode.Error triggers recovery; busy, locked and
                    // every other code go straight to the rethrow below.
                    if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        //SQL Error
                        EnsureTable();
                        // EnsureTable has already run for any generic SQL error, but only a "no
                        // such table:" message is turned into ImmediateRetryIgnoreErrorException,
                        // with the original as inner exception.
                        if (sex.Message.Contains("no such table:"))
                        {
                            throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                        }
                    }
                    // A bare throw keeps the original stack trace for every case not turned into
                    // the retry exception.
                    throw;
                }
            }, "Database execute reader");
        }

        #endregion

        #region Extra Save
        /// <summary>
        ///  Inserts a list of objects in the database in a single transaction
        /// </summary>
        /// <param name="objects"></param>
        public void BulkInsert(List<Dictionary<string, object>> objects)
        {
            // The table is ensured before the transaction opens, so the INSERTs inside it do not
            // hit a missing table.
            EnsureTable();

            // The column list comes from every mapped property, not from the dictionaries, so each
            // row's statement names the same full column set while each dictionary supplies
            // parameters only for its own keys.
            List<string> properties = new List<string>();
            foreach (CmtPropertyInfo cmtInfo in _propertyInfoMap.Values)
            {
                properties.Add(cmtInfo.PropertyInfo.Name);
            }

            using (IDbConnection connection = GetConnection())
            {
                string commandText;
                // One transaction spans all rows: Commit runs only after every ExecuteCommand
                // succeeded. If one throws, the transaction is disposed in finally without a
                // Commit, which rolls it back under the usual ADO.NET rule.
                IDbTransaction transaction = connection.BeginTransaction();
                try
                {
                    foreach (Dictionary<string, object> item in objects)
                    {
                        List<IDbDataParameter> parameters = new List<IDbDataParameter>();
                        foreach (KeyValuePair<string, object> entry in item)
                        {
                            // Each dictionary key serves as both column name and parameter name,
                            // so keys must match mapped property names.
                            parameters.Add(GetParameterWithValue(entry.Key, entry.Key, entry.Value, true));
                        }

                        // The command text is identical for every row even though it is rebuilt
                        // inside the loop; only the parameter list differs.
                        commandText = $"INSERT OR REPLACE INTO {_tableName} ({GetColumns(properties)}) VALUES ({GetColumns(properties, "@")})";
                        ExecuteCommand(connection, transaction, commandText, parameters);
                    }
                    transaction.Commit();
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Insert multiple entries into the database
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="values"></param>
        /// <param name="defaultValuesObject"></param>
        public void BulkInsert(List<string> ids, Dictionary<string, object> values, object defaultValuesObject)
        {
            // Writes one row per id, all sharing the same non-key values: properties present in
            // values take those values, and all others take the value read from
            // defaultValuesObject.
            EnsureTable();

            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            HashSet<string> inputs = new HashSet<string>(values.Keys);
            inputs.Add(_primaryKeyName);

            List<string> properties = new List<string>();
            // Example: mapped properties Id, Name, Size with key Id and values {Name: "x"}: Name
            // is bound to "x", Size is read from defaultValuesObject, and Id is skipped here and
            // placed in slot 0 below.
            foreach (CmtPropertyInfo cmtInfo in _propertyInfoMap.Values)
            {
                properties.Add(cmtInfo.PropertyInfo.Name);

                // If the PropertyInfo Name is not the Primary Key, then add the value
                // to the parameter list:
                if (_primaryKeyName != cmtInfo.PropertyInfo.Name)
                    parameters.Add(inputs.Contains(cmtInfo.PropertyInfo.Name)
                        ? GetParameterWithValue(cmtInfo.PropertyInfo.Name, cmtInfo.PropertyInfo.Name, values[cmtInfo.PropertyInfo.Name], true)
                        : GetParameter(cmtInfo.PropertyInfo.Name, cmtInfo.PropertyInfo.Name, defaultValuesObject));
            }

            // Add the Primary Key. If PK is not the first attribute in the object, this can cause 
            // database constraint errors:
            parameters.Insert(0, GetParameterWithValue(_primaryKeyName, _primaryKeyName, string.Empty, true));

            // All ids are written in one transaction; as in the other BulkInsert overload, an
            // exception disposes it without a Commit.
            using (IDbConnection connection = GetConnection())
            {
                string commandText;
                IDbTransaction transaction = connection.BeginTransaction();
                try
                {
                    foreach (string id in ids)
                    {
                        // Slot 0 is replaced for each id, while every other slot keeps the same
                        // parameter objects across all rows.
                        parameters[0] = GetParameterWithValue(_primaryKeyName, _primaryKeyName, id, true);

                        // Defaults that are null get no parameter, so only the columns that have one are written.
                        List<string> columns = parameters.Where(i => i != null).Select(i => i.ParameterName).ToList();
                        // The column list is rebuilt for each id, but only slot 0 changes between
                        // ids, so the text comes out the same each time.
                        commandText = $"INSERT OR REPLACE INTO {_tableName} ({GetColumns(columns)}) VALUES ({GetColumns(columns, "@")})";
                        ExecuteCommand(connection, transaction, commandText, parameters);
                    }
                    // Commit runs once after the last id; with an empty ids list it commits an
                    // empty transaction.
                    transaction.Commit();
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates a list of objects
        /// </summary>
        /// <param name="objects">A list (of string which is the id parameter and int which is the index in objects) of objects of name value pairs to update.</param>
        /// <param name="field">The field to use to filter the entries</param>
        public void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field)
        {
            // Builds one script of semicolon-separated UPDATE statements, one per outer key, and
            // sends it in a single ExecuteCommand call; null or empty input sends nothing.
            if (objects == null || objects.Count == 0)
            {
                return;
            }

            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            StringBuilder command = new StringBuilder();
            object? value;
            int parameterCounter = 0;

            // Index is the key's position in enumeration order and names the filter placeholder
            // @fN, while SET values use one running @pN counter across the whole script, so no
            // name repeats. Example: {"a": {X: 1, Y: null}, "b": {X: 2}} gives "UPDATE t SET X =
            // @p0,Y = NULL WHERE field = @f0;UPDATE t SET X = @p1 WHERE field = @f1;".
            var objectsWithIndex = objects.Keys.Select((id, index) => new { Id = id, Index = index });
            foreach (var item in objectsWithIndex)
            {
                command.Append($"UPDATE {_tableName} SET ");
                string separator = "";
                foreach (string name in objects[item.Id].Keys)
                {
                    value = objects[item.Id][name];
                    command.Append(separator);
                    // Null values become a literal NULL with no parameter, so the counter advances
                    // only for bound values.
                    if (value == null)
                    {
                        command.Append($"{name} = NULL");
                    }
                    else
                    {
                        command.Append($"{name} = @p{parameterCounter}");
                        parameters.Add(GetParameterWithValue(name, "p" + parameterCounter, value!, true));
                        parameterCounter++;
                    }

                    separator = ",";
                }
                // The outer dictionary key is the value compared against field, bound as a string.
                command.Append($" WHERE {field} = @f{item.Index};");
                parameters.Add(GetParameterWithValue(field, "f" + item.Index, item.Id, true));
            }

            // The whole script goes out in one call, so either all statements reach the database
            // together or the call throws.
            ExecuteCommand(command.ToString(), parameters);
        }

        /// <summary>
        /// Updates the selected rows to have the desired values
        /// </summary>
        /// <param name="valuesToSet">Name value pairs of keys and expected values</param>
        /// <param name="field">Field name for filtering criteria (WHERE x = @y)</param>
        /// <param name="value">Value for filtering criteira (WHERE x = @y)</param>
        public void BulkUpdate(Dictionary<string, object> valuesToSet, string? field = null, string? value = null)
        {
            // One UPDATE sets every listed column to the same value on each row matching field =
            // value; with field null no WHERE is written and every row in the table is updated.
            if (valuesToSet == null || valuesToSet.Count == 0)
            {
                return;
            }

            StringBuilder command = new StringBuilder();
            command.Append($"UPDATE {_tableName} SET ");
            List<IDbDataParameter> parameters;

            string separator = "";
            parameters = new List<IDbDataParameter>();
            foreach (string name in valuesToSet.Keys)
            {
                command.Append(separator);
                // Each column is bound under its own name, while the filter uses an "f" prefix.
                // This keeps a filter on a column that is also being set from clashing with that
                // column's parameter. SQLite matches parameter names by case, and the helper
                // lower-cases them, so the placeholders are lower-cased too.
                command.Append($"{name}=@{name.ToLowerInvariant()}");
                // The separator becomes a comma only after the first column, so "SET " is followed
                // directly by the first assignment.
                separator = ",";
                // The parameter is named after the column, matching the @name placeholder written
                // above, and is added only when the helper returns one.
                var parameter = GetParameterWithValue(name, name, valuesToSet[name], true);
                if (parameter != null)
                    parameters.Add(parameter);
            }

            if (field != null)
            {
                // Example: field "Status" gives " WHERE Status = @fstatus", bound through the
                // parameter named "fStatus".
                command.Append($" WHERE {field} = @f{field.ToLowerInvariant()}");
                parameters.Add(GetParameterWithValue(field, "f" + field, value, true));
            }

            ExecuteCommand(command.ToString(), parameters);
        }

        /// <summary>
        /// Deletes all tables and recreates them
        /// </summary>
        public void Recreate()
        {
            // Drops only this object's table, _tableName, and only when the parameterless Exists()
            // reports true; EnsureTable then creates it again empty, so every row is lost.
            if (Exists())
            {
                // The table name goes into the SQL as text, formatted with the invariant culture.
                string query = string.Format(CultureInfo.InvariantCulture, "DROP TABLE {0}", _tableName);
                ExecuteCommand(query, new List<IDbDataParameter>());
            }
            EnsureTable();
        }
        #endregion
        #endregion

        #region Get entries

        /// <summary>
        /// Retrieves all entries from the database with an exact (and) match on all specified columns.
        /// </summary>
        /// <param name="constraints">Column constraints</param>
        /// <param name="distinct">If true, distinct</param>
        /// <returns></returns>
        public TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct)
        {
            StringBuilder query = new StringBuilder();
            // Only the key column is selected; with distinct false the empty string just leaves an
            // extra space, which SQLite accepts.
            query.AppendFormat("SELECT {0} {1} FROM {2}", distinct ? "DISTINCT" : string.Empty, this._normalizedPrimaryKeyName, this._tableName);

            (string whereStatement, List<IDbDataParameter> parameters) = GetWhere(constraints, true);
            // With isFirstStatement true the clause starts with " WHERE "; a null or empty
            // dictionary adds no clause, so every id in the table is returned.
            query.Append(whereStatement);

            using IDbConnection conn = GetConnection();
            // The connection opened above is lent to ReadDataAsTableEntryList and disposed when
            // this method returns.
            List<TableEntry> items = this.ReadDataAsTableEntryList(query.ToString(), parameters, conn);
            return items.ToArray();
        }

        /// <summary>
        /// Returns the IDs of a filtered and ordered objects set.
        /// </summary>
        /// <param name="constraints">Name-value pair filters</param>
        /// <param name="orderBy">Primary Key for sorting the results, can be the Primary Key, or any other property</param>
        /// <returns>Entries IDs</returns>
        public TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy)
        {
            StringBuilder query = new StringBuilder();
            // Only the key column is read, so callers get ids and load the objects separately.
            query.AppendFormat($"SELECT {_normalizedPrimaryKeyName} FROM {_tableName}");

            (string whereStatement, List<IDbDataParameter> parameters) = GetWhere(constraints, true);
            // AppendLine puts a newline after the WHERE clause, which SQLite treats as whitespace
            // before ORDER BY.
            query.AppendLine(whereStatement);

            // orderBy goes into the SQL as text, so it can be a column name or any expression
            // SQLite accepts after ORDER BY.
            query.AppendFormat($" ORDER BY {orderBy}");

            using IDbConnection conn = GetConnection();

            List<TableEntry> items = this.ReadDataAsTableEntryList(query.ToString(), parameters, conn);
            return items.ToArray();
        }

        public TableEntry[] GetEntriesOrdered<TO>(Dictionary<string, object> constraints, List<SortColumn> sortColumns)
        {
            StringBuilder query = new StringBuilder();
            query.AppendFormat($"SELECT {_normalizedPrimaryKeyName} FROM {_tableName}");

            (string whereStatement, List<IDbDataParameter> parameters) = GetWhere(constraints, true);
            query.Append(whereStatement);

            // A null or empty sortColumns list leaves the query unordered.
            if (sortColumns != null && sortColumns.Any())
            {
                query.Append(" ORDER BY ");
                for (int i = 0; i < sortColumns.Count; i++)
                {
                    // The bound value is lower-cased to match the lower-cased property-name
                    // literals inside the CASE expressions; these names start with "@sortedColumn"
                    // and so cannot collide with GetWhere's "@valueN" names.
                    parameters.Add(_typeHelper.GetParameter($"@sortedColumn{i}", sortColumns[i].ColumnName.ToLower()));

                    // Properties carrying NotPersistableAttribute are left out, so a sort column
                    // naming one of them matches no CASE and has no effect.
                    var properties = typeof(TO).GetProperties()
                        .Where(i => !i.CustomAttributes.Any() || i.CustomAttributes.All(i => i.AttributeType != typeof(NotPersistableAttribute)))
                        .ToArray();

                    for (int y = 0; y < properties.Length; y++)
                    {
                        // Example: TO with properties Id and Name and one sort column Name DESC
                        // gives "CASE WHEN @sortedColumn0 = 'id' THEN id END DESC, CASE WHEN
                        // @sortedColumn0 = 'name' THEN name END DESC" with @sortedColumn0 bound to
                        // "name".
                        query.AppendFormat(
                            "CASE WHEN @sortedColumn{2} = '{0}' THEN {0} END {1}",
                            properties[y].Name.ToLower(),
                            sortColumns[i].SortDirection,
                            i);

                        // A comma goes between the CASE terms of one sort column, and the check at
                        // the end of the outer loop adds one between sort columns.
                        if (y + 1 < properties.Length)
                        {
                            query.Append(", ");
                        }
                    }

                    if (i + 1 < sortColumns.Count)
                    {
                        query.Append(", ");
                    }
                }
            }

            using IDbConnection conn = GetConnection();

            List<TableEntry> items = this.ReadDataAsTableEntryList(query.ToString(), parameters, conn);
            return items.ToArray();
        }

        /// <summary>
        /// Each pair becomes a DbConstraint carrying only Name and Value; a null list is replaced
        /// by an empty one, which yields no WHERE clause.
        /// </summary>
        public virtual IEnumerable<TO> GetObjectsDeferred<TO>(List<KeyValuePair<string, object>> constraints, Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
                return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            List<DbConstraint> dbConstraints = new List<DbConstraint>();
            foreach (var item in constraints)
            {
                dbConstraints.Add(new DbConstraint { Name = item.Key, Value = item.Value });
            }

            return GetObjectsDeferred<TO>(dbConstraints, paging, useOrOperator, -1);
        }

        /// <summary>
        /// Same conversion for a dictionary: one DbConstraint per key, in the dictionary's
        /// enumeration order.
        /// </summary>
        public virtual IEnumerable<TO> GetObjectsDeferred<TO>(Dictionary<string, object> constraints = null, Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
                return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            return GetObjectsDeferred<TO>(constraints.Keys.Select(i => new DbConstraint { Name = i, Value = constraints[i] }).ToList(), paging, useOrOperator);
        }

        /// <summary>
        /// Retreive objects from the database using a set of constraints as a filter
        /// </summary>
        /// <typeparam name="TO">Class type</typeparam>
        /// <param name="constraints">Constraints</param>
        /// <param name="paging">Paging</param>
        /// <param name="useOrOperator"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public virtual IEnumerable<TO> GetObjectsDeferred<TO>(List<DbConstraint> constraints, Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            // The method is an iterator: nothing, not even opening the connection, runs until the
            // caller starts enumerating, and the connection and reader stay open until enumeration
            // finishes or the enumerator is disposed. Each row becomes a new TO filled by
            // SetRowValues.
            StringBuilder query = new StringBuilder();
            query.Append($"SELECT * FROM {_tableName}");

            (string whereStatement, List<IDbDataParameter> parameters) = GetWhere(constraints, true, useOrOperator);
            // The OR/AND choice applies to every join in the clause, with no grouping.
            query.Append(whereStatement);

            // SQLite reads "LIMIT a, b" as offset a and count b. Pages count from zero, so
            // PageNumber 2 with PageSize 10 returns the 21st through 30th matching rows. There is no
            // ORDER BY, so which rows fall in a page depends on SQLite's scan order.
            if (paging?.PageSize != null && paging.PageNumber != null)
            {
                // LIMIT is added only when both PageSize and PageNumber have values; a null paging
                // or either value missing returns every matching row.
                query.Append(
                    $" LIMIT {paging.PageNumber * paging.PageSize}, {paging.PageSize}");
            }

            using IDbConnection conn = GetConnection();
            using IDbCommand cmd = _typeHelper.GetCommand();
            // The command gets the connection opened just above, which lives as long as the
            // enumeration does.
            cmd.Connection = conn;
            cmd.CommandText = query.ToString();

            try
            {
                if (parameters != null)
                {
                    foreach (IDbDataParameter parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                }

                using var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // A fresh TO is created per row, so the objects yielded never share state.
                    TO newObj = new TO();
                    SetRowValues(newObj, reader);
                    yield return newObj;
                }
            }
            finally
            {
                // On an iterator this finally runs when enumeration ends or the enumerator is
                // disposed, not when the method first returns.
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Converts the pairs into DbConstraint objects with Name and Value only, then delegates,
        /// forwarding every option; a null list means no filter.
        /// </summary>
        public virtual List<TO> GetObjects<TO>(List<KeyValuePair<string, object>> constraints, Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
                return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            List<DbConstraint> dbConstraints = new List<DbConstraint>();
            foreach (var item in constraints)
            {
                dbConstraints.Add(new DbConstraint { Name = item.Key, Value = item.Value });
            }

            return GetObjects<TO>(dbConstraints, paging, useOrOperator, commandTimeout);
        }

        /// <summary>
        /// Dictionary form of the same conversion, keeping the dictionary's enumeration order for
        /// the placeholder numbers.
        /// </summary>
        public virtual List<TO> GetObjects<TO>(Dictionary<string, object> constraints = null, Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
                return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            return GetObjects<TO>(constraints.Keys.Select(i => new DbConstraint { Name = i, Value = constraints[i] }).ToList(), paging, useOrOperator, commandTimeout);
        }

        /// <summary>
        /// Retreive objects from the database using a set of constraints as a filter
        /// </summary>
        /// <typeparam name="TO">Class type</typeparam>
        /// <param name="constraints">Constraints</param>
        /// <param name="paging">Paging</param>
        /// <param name="useOrOperator"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public virtual List<TO> GetObjects<TO>(List<DbConstraint> constraints, Paging? paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    // ToList drains the deferred query inside the retry, so a failure while
                    // reading rows makes the next attempt start a whole new enumeration instead of
                    // returning a partial list.
                    return GetObjectsDeferred<TO>(constraints, paging, useOrOperator, commandTimeout).ToList();
                }
                catch (SQLiteException sex)
                {
                    // The same recovery as HasRows: EnsureTable on any generic error, and the
                    // retry exception only for a missing table.
                    if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        //SQL Error
                        EnsureTable();
                        if (sex.Message.Contains("no such table:"))
                        {
                            throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                        }
                    }
                    throw;
                }
            }, "Database get objects");
        }

        /// <summary>
        /// Retrieves objects by a custom query, in this case TO type must have an id
        /// </summary>
        /// <typeparam name="TO">The type of the object to return. MUST have a DbId</typeparam>
        /// <param name="query">Defined Query</param>
        /// <param name="parameters">Query Parameters</param>
        /// <returns>Entries</returns>
        public List<TO> GetObjectsByCustomQuery<TO>(string query, Dictionary<string, object> parameters) where TO : new()
        {
            // Runs caller-supplied SQL with parameters bound under the dictionary keys exactly as
            // given, so the keys must match the placeholders in query. Each row becomes a new TO
            // filled by SetRowValues.
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    return GetObjectsByCustomQueryInternal();
                }
                catch (SQLiteException sex)
                {
                    if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        //SQL Error
                        EnsureTable();
                        if (sex.Message.Contains("no such table:"))
                        {
                            throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                        }
                    }
                    throw;
                }
            }, "Database get objects");

            // A local function capturing query and parameters, so every retry attempt builds its
            // own command, connection and result list.
            List<TO> GetObjectsByCustomQueryInternal()
            {
                List<TO> items = new List<TO>();
                using IDbCommand cmd = _typeHelper.GetCommand();
                try
                {
                    using IDbConnection conn = cmd.Connection = GetConnection();
                    // The connection is assigned to cmd.Connection and disposed when the try block
                    // ends, before the finally clears the parameters.
                    cmd.CommandText = query;
                    if (parameters != null)
                    {
                        foreach (KeyValuePair<string, object> parameter in parameters)
                        {
                            cmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                        }
                    }

                    using IDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        TO item = new TO();
                        SetRowValues(item, reader);
                        items.Add(item);
                    }
                    reader.Close();
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
                // An empty list is returned when the query yields no rows.
                return items;
            }
        }

        /// <summary>
        /// Gets all entry IDs
        /// </summary>
        /// <returns></returns>
        public TableEntry[] GetAllEntries()
        {
            List<TableEntry> items;
            using IDbConnection conn = GetConnection();
            // Returns every key in the table, with no filter and no ORDER BY.
            string query = string.Format($"SELECT {_normalizedPrimaryKeyName} FROM {_tableName}");
            items = this.ReadDataAsTableEntryList(query, new List<IDbDataParameter>(), conn);
            return items.ToArray();
        }

        /// <summary>
        /// Gets entries that match the specified name and value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public TableEntry[] GetEntries(string name, string value)
        {
            List<TableEntry> items;
            // name is used as both filter and sort column; since every match has the same value in
            // it, the order among matches is left to SQLite.
            string query = string.Format($"SELECT {_normalizedPrimaryKeyName} FROM {_tableName} WHERE {name}=@value1 ORDER BY {name}");
            List<IDbDataParameter> parameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value1", value)
            };

            using IDbConnection conn = GetConnection();
            items = this.ReadDataAsTableEntryList(query, parameters, conn);
            return items.ToArray();
        }

        /// <summary>
        /// Runs the query on the caller's connection under RetryExecuter and reads column 0 of each
        /// row as a string into TableEntry.Id. The parameter objects are added at the start of each
        /// attempt and cleared in finally, so a retry adds the same objects to a fresh command.
        /// </summary>
        private List<TableEntry> ReadDataAsTableEntryList(string query, IEnumerable<IDbDataParameter> parameters, IDbConnection connection)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    List<TableEntry> items = new List<TableEntry>();
                    using (IDbCommand cmd = _typeHelper.GetCommand())
                    {
                        try
                        {
                            cmd.Connection = connection;
                            cmd.CommandText = query;
                            // This command uses its own 120-second timeout.
                            cmd.CommandTimeout = 120; // 2 min timeout
                            foreach (IDbDataParameter param in parameters)
                            {
                                cmd.Parameters.Add(param);
                            }

                            using (IDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Column 0 is the single selected column, always the key
                                    // column in the callers shown here.
                                    TableEntry item = new TableEntry
                                    {
                                        Id = reader.GetString(0)
                                    };
                                    items.Add(item);
                                }

                                reader.Close();
                            }
                        }
                        finally
                        {
                            cmd.Parameters.Clear();
                        }
                    }
                    return items;
                }
                catch (SQLiteException sex)
                {
                    // A missing table is recreated by EnsureTable and the retry exception is
                    // raised; other SQL errors still call EnsureTable before being rethrown.
                    if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        //SQL Error
                        EnsureTable();
                        if (sex.Message.Contains("no such table:"))
                        {
                            throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                        }
                    }
                    throw;
                }
            }, "Database read IDs");
        }

        /// <summary>
        /// Gets entries that match the given name, have a message size larger than the specified size and match the given value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="messageSize"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public TableEntry[] GetEntries(string name, string messageSize, string value)
        {
            // Filters on name = value and on the length of the MessageText column being strictly
            // greater than messageSize, which is bound as a string and cast to INTEGER by SQLite.
            // Example: messageSize "1000" keeps rows whose MessageText is longer than 1000; for
            // text, SQLite's length counts characters. Query, parameters and connection are all
            // built inside the lambda, so each attempt starts clean.
            return RetryExecuter.Execute(() =>
            {
                List<TableEntry> items = new List<TableEntry>();
                string query = string.Format($"SELECT {_normalizedPrimaryKeyName} FROM {_tableName} WHERE {name}=@value1 and length(MessageText) > CAST(@messageSize AS INTEGER) ORDER BY {name}");
                List<IDbDataParameter> parameters = new List<IDbDataParameter>
                {
                    _typeHelper.GetParameter("@value1", value),
                    _typeHelper.GetParameter("@messageSize", messageSize)
                };

                using (IDbConnection conn = GetConnection())
                {
                    using (IDbCommand cmd = _typeHelper.GetCommand())
                    {
                        IDataReader reader;
                        cmd.Connection = conn;
                        cmd.CommandText = query;
                        // The same 120-second timeout as ReadDataAsTableEntryList.
                        cmd.CommandTimeout = 120; // 2 min timeout
                        foreach (IDbDataParameter param in parameters)
                        {
                            cmd.Parameters.Add(param);
                        }

                        try
                        {
                            using (var r = cmd.ExecuteReader())
                            {
                                reader = r;
                                while (reader.Read())
                                {
                                    TableEntry item = new TableEntry
                                    {
                                        Id = reader.GetString(0)
                                    };
                                    items.Add(item);
                                }

                                reader.Close();
                            }
                        }
                        catch (SQLiteException sex)
                        {
                            // Recovery is handled inside the retry lambda here, but with the same
                            // rules as the other readers.
                            if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                            {
                                //SQL Error
                                EnsureTable();
                                if (sex.Message.Contains("no such table:"))
                                {
                                    throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                                }
                            }
                            throw;
                        }
                        finally
                        {
                            cmd.Parameters.Clear();
                        }
                    }
                }
                // The result list is created inside the lambda, so rows from a failed attempt
                // never reach the returned array.
                return items.ToArray();
            }, "Database get enties");
        }

        /// <summary>
        /// Reads from the fixed InternalMailMessage table whatever _tableName is, opening its
        /// connection with GetConnectionInternal. Columns 0 to 2 are Id, InternalSubject and
        /// InternalDate; null is returned when no row has the id.
        /// </summary>
        public PartialMailEntry GetPartialMailEntry(string id)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using IDbConnection conn = GetConnectionInternal();
                    using IDbCommand cmd = _typeHelper.GetCommand();
                    cmd.Connection = conn;
                    // The table and column names are written into the query itself, and only the
                    // id is bound.
                    cmd.CommandText = "SELECT Id, InternalSubject, InternalDate FROM InternalMailMessage WHERE Id=@value";
                    cmd.Parameters.Add(_typeHelper.GetParameter("@value", id));

                    try
                    {
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            PartialMailEntry ret = null;
                            if (reader.Read())
                            {
                                ret = new PartialMailEntry
                                {
                                    Id = reader.GetString(0),
                                    Subject = reader.GetString(1),
                                    Date = reader.GetDateTime(2)
                                };
                            }
                            reader.Close();
                            return ret;
                        }
                    }
                    finally
                    {
                        cmd.Parameters.Clear();
                    }
                }
                catch (SQLiteException sex)
                {
                    // Note that the recovery calls EnsureTable for this instance's own table, the
                    // same call used by every other catch here.
                    if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        //SQL Error
                        EnsureTable();
                        if (sex.Message.Contains("no such table:"))
                        {
                            throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                        }
                    }
                    throw;
                }
            }, "Database get partial mail entry");
        }
        #endregion

        #region Delete entries
        /// <summary>
        /// Delete an entry given its ID
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Delete(string value)
        {
            // Deletes by primary key; the result is true only when ExecuteCommand returns a
            // non-zero value, so a missing id gives false.
            string query = string.Format($"DELETE FROM {_tableName} WHERE {_normalizedPrimaryKeyName}=@value");
            List<IDbDataParameter> parameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value", value)
            };
            return ExecuteCommand(query, parameters) != 0;
        }

        public bool Delete(List<DbConstraint> constraints)
        {
            // The IsEmpty guard runs first; once one or more constraints get past it, GetWhere
            // always writes a WHERE clause.
            ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));

            StringBuilder query = new StringBuilder();
            query.Append($"DELETE FROM {_tableName}");

            (string whereStatement, List<IDbDataParameter> parameters) = GetWhere(constraints, true);
            query.Append(whereStatement);

            // Constraints are joined with AND, since this call does not pass useOrOperator.
            return ExecuteCommand(query.ToString(), parameters) != 0;
        }
        #endregion

        #region Extra get
        /// <summary>
        /// Counts the number of elements in the database. This is a fast operation.
        /// </summary>
        /// <returns></returns>
        public int Count(List<DbConstraint> constraints)
        {
            // Runs SELECT COUNT(*) through the same WHERE builder as the object queries; an empty
            // or null list counts every row.
            StringBuilder query = new StringBuilder();
            query.Append($"SELECT COUNT(*) FROM {_tableName}");

            (string whereStatement, List<IDbDataParameter> parameters) = GetWhere(constraints, true);
            query.Append(whereStatement);


            using IDbConnection conn = GetConnection();
            using IDbCommand cmd = _typeHelper.GetCommand();
            cmd.Connection = conn;
            cmd.CommandText = query.ToString();
            foreach (IDbDataParameter param in parameters)
            {
                cmd.Parameters.Add(param);
            }

            try
            {
                using IDataReader reader = cmd.ExecuteReader();
                int i = 0;
                // COUNT(*) always yields one row, so the default of 0 applies only if the reader
                // returns none at all.
                if (reader.Read())
                {
                    // GetInt32 reads the count as a 32-bit integer.
                    i = reader.GetInt32(0);
                }
                reader.Close();
                return i;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }
        #endregion

        #region Extensibility
        /// <summary>
        /// Fills obj from the first row whose key equals value and returns whether such a row was
        /// found. The arguments are copied into locals that the lambda captures and that also go
        /// into the retry label, which names obj's type and the key value.
        /// </summary>
        public bool Load(object obj, string value)
        {
            var v = value;
            object o = obj;
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using IDbConnection conn = GetConnectionInternal();
                    // The connection comes from GetConnectionInternal and is disposed at the end
                    // of each attempt.
                    return LoadInternal(_normalizedPrimaryKeyName, v, o, conn);
                }
                catch (SQLiteException sex)
                {
                    if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        //SQL Error
                        EnsureTable();
                        if (sex.Message.Contains("no such table:"))
                        {
                            throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                        }
                    }
                    throw;
                }
            }, $"Database load [{o.GetType().FullName}], Constraint: {_normalizedPrimaryKeyName} = {v}");
        }

        private bool LoadInternal(string normalizedPrimaryKeyName, string v, object o, IDbConnection conn)
        {
            // The key column name is written into the SQL and only the key value is bound as
            // @value.
            string query = string.Format($"SELECT * FROM {_tableName} WHERE {normalizedPrimaryKeyName}=@value");
            return LoadInternalUsingQuery(v, o, conn, query);
        }

        /// <summary>
        /// Only the first row is read, and SetRowValues copies its columns into o; when no row
        /// matches, o's properties are left as they were and false is returned.
        /// </summary>
        private bool LoadInternalUsingQuery(string v, object o, IDbConnection conn, string query)
        {
            bool loaded = false;
            using (IDbCommand cmd = _typeHelper.GetCommand())
            {
                try
                {
                    cmd.Connection = conn;
                    cmd.CommandText = query;
                    // The value is bound as the @value placeholder that the query text must
                    // contain.
                    cmd.Parameters.Add(_typeHelper.GetParameter("@value", v));

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            loaded = true;
                            SetRowValues(o, reader);
                        }
                        reader.Close();
                    }
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }

            return loaded;
        }

        public object LoadSingleValue(string name, object obj)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using IDbConnection conn = GetConnectionInternal();
                    using IDbCommand cmd = _typeHelper.GetCommand();
                    // name is written into the SQL as the selected column, and the key value is
                    // read from obj.
                    string query = string.Format("SELECT {0} FROM {1} WHERE {2}=@constraint", name, _tableName, _normalizedPrimaryKeyName);
                    try
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = query;
                        cmd.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));
                        using IDataReader reader = cmd.ExecuteReader();
                        object ret = null;
                        if (reader.Read())
                        {
                            // The raw column value is returned without conversion; a database NULL
                            // comes back as whatever GetValue gives for it, DBNull.Value in
                            // ADO.NET, while no matching row gives null.
                            ret = reader.GetValue(0);
                        }
                        reader.Close();
                        return ret;
                    }
                    finally
                    {
                        cmd.Parameters.Clear();
                    }
                }
                catch (SQLiteException sex)
                {
                    if (sex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        //SQL Error
                        EnsureTable();
                        if (sex.Message.Contains("no such table:"))
                        {
                            throw new ImmediateRetryIgnoreErrorException("EnsureTable() called, Retry after table is created.", sex);
                        }
                    }
                    throw;
                }
            }, "Database load single value");
        }

        public void CheckSchema()
        {
            // GetColumnNames returns an empty list for a table that does not exist, which the
            // check below reads as nothing to alter.
            List<string> columnNames = GetColumnNames(_tableName);

            // Table doesn't exist yet
            if (columnNames.Count == 0)
            {
                return;
            }

            IDbTransaction transaction = null;
            try
            {
                List<string> commands = new List<string>();
                Dictionary<string, SortedList<int, string>> multiColumnIndexes = new Dictionary<string, SortedList<int, string>>();
                var allMultiColumnIndexProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var currentMultiColumnIndexProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (CmtPropertyInfo cmtInfo in _propertyInfoMap.Values)
                {
                    // Both sides are lower-cased, so the match ignores case: a property
                    // MessageText matches a column messagetext.
                    if (!columnNames.Contains(cmtInfo.PropertyInfo.Name.ToLowerInvariant()))
                    {
                        // GetColumnTypes supplies the column definition text that follows ADD.
                        commands.Add($"ALTER TABLE {_tableName} ADD {GetColumnTypes(cmtInfo, _dbType, _tableName)}");

                        // Single-column index names follow Property_Table_Index, for example
                        // Size_Mail_Index for property Size on table Mail.
                        if (cmtInfo.HasIndex == true)
                            commands.Add($"CREATE INDEX {cmtInfo.PropertyInfo.Name}_{_tableName}_Index ON {_tableName} ({cmtInfo.PropertyInfo.Name});");

                        if (cmtInfo.HasMultiColumnIndex)
                        {
                            // Multi-column index data from newly added columns is gathered into
                            // allMultiColumnIndexProperties.
                            CheckPropertyForMultiColumnIndex(cmtInfo, multiColumnIndexes, allMultiColumnIndexProperties);
                        }
                    }
                    else if (cmtInfo.HasMultiColumnIndex)
                    {
                        // Multi-column index data from columns that already exist is gathered into
                        // currentMultiColumnIndexProperties instead.
                        CheckPropertyForMultiColumnIndex(cmtInfo, multiColumnIndexes, currentMultiColumnIndexProperties);
                    }
                }

                // The index key decides the branch: when it is in both sets the index is dropped
                // and recreated, and otherwise it is only created.
                foreach (var mci in multiColumnIndexes)
                {
                    if (mci.Value != null && mci.Value.Values.Count > 0)
                    {
                        if (currentMultiColumnIndexProperties.Contains(mci.Key) && allMultiColumnIndexProperties.Contains(mci.Key))
                        {
                            // Index Exists, Update:
                            commands.Add($"DROP INDEX {mci.Key}_{_tableName}_Index;");
                            // SortedList keeps the columns in ascending key order, so Values joins
                            // them in that order into the index definition.
                            commands.Add($"CREATE INDEX {mci.Key}_{_tableName}_Index ON {_tableName} ({string.Join(",", mci.Value.Values)});");
                        }
                        else
                        {
                            // Index not found, so create a new one:
                            commands.Add($"CREATE INDEX {mci.Key}_{_tableName}_Index ON {_tableName} ({string.Join(",", mci.Value.Values)});");
                        }
                    }
                }

                // When nothing differs, no connection or transaction is opened at all.
                if (commands.Count > 0)
                {
                    using (IDbConnection connection = GetConnection())
                    {
                        transaction = connection.BeginTransaction();
                        foreach (string command in commands)
                        {
                            // Commands run in the order queued: column additions and single-column
                            // indexes first, then the multi-column indexes.
                            ExecuteCommand(connection, transaction, command);
                        }
                        transaction.Commit();
                        transaction.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // If any command throws, Rollback is tried on the captured transaction and any
                // error from the rollback itself is ignored, so the DatabaseException below is
                // what the caller sees.
                try { transaction?.Rollback(); } catch (Exception) { }
                // Only the message text is carried into DatabaseException; the original exception
                // is not attached as inner exception.
                throw new DatabaseException($"Unable to update schema. {ex.Message}");
            }
        }

        private List<string> GetColumnNames(string tableName)
        {
            try
            {
                string query = string.Format($"PRAGMA table_info('{tableName}')");
                string colName = "name";
                using IDbConnection conn = GetConnection();
                List<string> names = new List<string>();
                using IDbCommand cmd = _typeHelper.GetCommand();
                cmd.Connection = conn;
                cmd.CommandText = query;

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader[colName].ToString().ToLowerInvariant());
                    }

                    reader.Close();
                }

                return names;
            }
            catch (Exception ex)
            {
                // Any failure, including a connection error, is rethrown as DatabaseException
                // carrying only the message.
                throw new DatabaseException($"Unable to get column names. {ex.Message}");
            }
        }
        #endregion

        #region Custom queries

        /// <summary>
        /// Executes a custom query and returns the first column of the first row
        /// </summary>
        /// <typeparam name="V">Type of the returned value</typeparam>
        /// <param name="query">Defined Query</param>
        /// <param name="parameters">Query Parameters</param>
        /// <returns></returns>
        public V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters)
        {
            // Runs the query under RetryExecuter with no EnsureTable handling; the retry label is
            // the only context passed.
            return RetryExecuter.Execute(() => ExecuteSingleCustomQueryInternal<V>(query, parameters), "Execute single custom query");
        }

        private V ExecuteSingleCustomQueryInternal<V>(string query, Dictionary<string, object>? parameters)
        {
            using IDbCommand cmd = _typeHelper.GetCommand();
            try
            {
                using IDbConnection conn = cmd.Connection = GetConnection();
                // Parameters are bound under the dictionary keys as given, so the keys must match
                // the placeholders in query.
                cmd.CommandText = query;
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        cmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                    }
                }

                using IDataReader reader = cmd.ExecuteReader();
                // With no rows the result stays default(V), for example 0 for int or null for a
                // reference type.
                V result = default!;
                if (reader.Read())
                {
                    // (V) on an object is an unboxing or reference cast with no numeric
                    // conversion, so V must be the exact runtime type reader[0] returns for that
                    // column.
                    result = (V)reader[0];
                }
                reader.Close();
                return result;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Executes a custom query and returns the columns of the first row by name
        /// </summary>
        /// <param name="query">Defined Query</param>
        /// <param name="parameters">Query Parameters</param>
        /// <returns></returns>
        public Dictionary<string, object> ExecuteCustomQuery(string query, Dictionary<string, object>? parameters = null)
        {
            // Returns the first row only, one entry per column keyed by its name; a query with no
            // rows gives an empty dictionary.
            return RetryExecuter.Execute(() => ExecuteCustomQueryInternal(query, parameters), "Execute custom query");
        }

        private Dictionary<string, object> ExecuteCustomQueryInternal(string query, Dictionary<string, object>? parameters)
        {
            using IDbCommand cmd = _typeHelper.GetCommand();
            try
            {
                using IDbConnection conn = cmd.Connection = GetConnection();
                cmd.CommandText = query;
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        cmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                    }
                }

                using IDataReader reader = cmd.ExecuteReader();
                Dictionary<string, object> values = new Dictionary<string, object>();
                if (reader.Read())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // The indexer assignment means a later column with the same name
                        // overwrites an earlier one instead of throwing.
                        values[reader.GetName(i)] = reader.GetValue(i);
                    }
                }
                reader.Close();
                return values;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Collects column 0 of every row, cast to T with the same exact-type rule as
        /// ExecuteSingleCustomQueryInternal; no rows gives an empty list.
        /// </summary>
        private List<T> ExecuteListCustomQueryInternal<T>(string query, Dictionary<string, object>? parameters)
        {
            List<T> values = new List<T>();
            using (IDbCommand cmd = _typeHelper.GetCommand())
            {
                try
                {
                    using IDbConnection conn = cmd.Connection = GetConnection();
                    cmd.CommandText = query;
                    if (parameters != null)
                    {
                        foreach (KeyValuePair<string, object> parameter in parameters)
                        {
                            cmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                        }
                    }

                    using IDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Each value is cast on its own, so one row of a different runtime type
                        // throws and ends the whole read.
                        values.Add((T)reader[0]);
                    }
                    reader.Close();
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }
            return values;
        }

        /// <summary>
        /// Checks whether any of the existing tables holds at least one row
        /// </summary>
        /// <returns></returns>
        public bool DoExistingTablesHaveData()
        {
            string? query = null;
            // Fetching the table names and counting their rows are retried as separate steps.
            List<string> tableNames = RetryExecuter.Execute(() => GetTableNames(), "Get Table Names");
            // With no tables the answer is false without building a count query.
            if (tableNames.Count == 0)
            {
                return false;
            }

            // Builds one query that sums COUNT(*) over every table. Example: tables A and B give
            // "SELECT SUM(RowCnt) AS TotalRows FROM ( SELECT COUNT(*) AS RowCnt FROM A  UNION ALL
            // SELECT COUNT(*) AS RowCnt FROM B  )".
            StringBuilder command = new StringBuilder("SELECT SUM(RowCnt) AS TotalRows FROM ( ");
            for (int i = 0; i < tableNames.Count; i++)
            {
                command.AppendFormat("SELECT COUNT(*) AS RowCnt FROM {0} ", tableNames[i]);
                // UNION ALL goes between entries only, never after the last one, so the subquery
                // stays valid.
                if (i < tableNames.Count - 1)
                {
                    command.Append(" UNION ALL ");
                }
            }
            command.Append(" )");
            query = command.ToString();

            // Any positive total means some table holds a row.
            return RetryExecuter.Execute(() => GetTotalRowCount(query), "All Tables Row Count") > 0;
        }

        #endregion

        #region Where statements

        private (string, List<IDbDataParameter>) GetWhere(IEnumerable<DbConstraint> constraints, bool isFirstStatement, bool useOrOperator = false)
        {
            StringBuilder where = new StringBuilder();
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            if (constraints != null)
            {
                string separator = isFirstStatement ? " WHERE " : " AND ";
                int count = 1;
                foreach (DbConstraint constraint in constraints)
                {
                    where.Append(separator);
                    where.AppendFormat("{0}{1}@value{2}", constraint.Name, constraint.Operator, count);
                    // The Operator text sits directly between name and placeholder, and the join
                    // word for the rest follows useOrOperator.
                    separator = useOrOperator ? " OR " : " AND ";
                    // Values are bound by position-based names, so two constraints on the same
                    // column get separate parameters.
                    parameters.Add(_typeHelper.GetParameter(string.Format("@value{0}", count), constraint.Value));
                    count++;
                }
            }
            return (where.ToString(), parameters);
        }

        /// <summary>
        /// The dictionary form always compares with "=" and joins with AND; a null dictionary gives
        /// an empty clause and an empty parameter list.
        /// </summary>
        private (string, List<IDbDataParameter>) GetWhere(Dictionary<string, object> constraints, bool isFirstStatement)
        {
            StringBuilder where = new StringBuilder();
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            if (constraints != null)
            {
                string separator = isFirstStatement ? " WHERE " : " AND ";
                int count = 1;
                foreach (string name in constraints.Keys)
                {
                    where.Append(separator);
                    where.AppendFormat("{0}=@value{1}", name, count);
                    separator = " AND ";
                    // Numbering matches the other overload, @value1 upward, so both produce the
                    // same parameter names for the same order.
                    parameters.Add(_typeHelper.GetParameter(string.Format("@value{0}", count), constraints[name]));
                    count++;
                }
            }
            return (where.ToString(), parameters);
        }

        #endregion
    }
}
