/*
 * Gives table-level access to one mapped object type on SQLite or SQL Server. It builds SQL text
 * from the table name, primary key column and property map held by DbBase. Reads return key lists
 * as TableEntry arrays (mostly through ReadIds), objects filled by SetRowValues, or raw first-row
 * and first-column values from queries the caller supplies. Writes use INSERT OR REPLACE on SQLite
 * and an UPDATE-then-INSERT batch inside an explicit transaction on SQL Server. Bulk writes use
 * one ADO.NET transaction on SQLite and SqlBulkCopy on SQL Server. Many reads run inside
 * RetryExecuter and call EnsureTable when SQLite reports a generic error.
 */
using System.Data.SQLite;

namespace MelveVia.Migrate.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Net.Mail;
    using System.Reflection;
    using System.Text;

    using MelveVia.Migrate.Common.Database;
    using MelveVia.Migrate.Common.Extensions;
    using MelveVia.Grpc.Common.Models;

    using Pri.LongPath;

    /// <summary>
    /// Implements IDbAccess on top of DbBase. DbBase supplies the connection factory, the type
    /// helper that makes commands and parameters, the table name, the primary key names, the
    /// property map, the row-to-object mapper and EnsureTable. Each method here composes SQL text
    /// and runs readers or writers over those pieces, usually with a fresh connection per call.
    /// </summary>
    public class DbAccess : DbBase, IDbAccess
    {
        /// <summary>
        /// Every argument is passed unchanged to the DbBase constructor, and this class adds no
        /// state of its own.
        /// </summary>
        public DbAccess(CmtDbType dbType, string connectionString, string databaseName, Type type, bool inheritedMembers, bool ignoreCase = false) : 
                    base(dbType, connectionString, databaseName, type, inheritedMembers, ignoreCase)
        {
        }

        /// <summary>
        /// Returns the primary key of every row that matches all the name/value pairs, each
        /// compared with equality. A null or empty dictionary produces no WHERE text, so every key
        /// in the table comes back.
        /// </summary>
        public TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct)
        {
            StringBuilder query = new StringBuilder();
            // Example: distinct true, key Id, table Mail and constraints {FolderId: 3} give
            // "SELECT DISTINCT Id FROM Mail WHERE FolderId=@value1". When distinct is false, the
            // empty string only leaves a double space after SELECT.
            query.AppendFormat("SELECT {0} {1} FROM {2}", 
                                     distinct ? "DISTINCT" : string.Empty,
                                     _normalizedPrimaryKeyName, 
                                     _tableName);
            (string whereClause, List<IDbDataParameter> parameters) = GetWhereClause(constraints);
            query.Append(whereClause);

            List<TableEntry> ids;
            // ReadIds uses this connection but does not dispose it. The using block closes it once
            // all of ReadIds' retry attempts are finished.
            using (IDbConnection connection = GetConnection()) {
                ids = ReadIds(query.ToString(), parameters, connection);
            }
            
            return ids.ToArray();
        }

        /// <summary>
        /// orderBy is raw SQL placed after ORDER BY, so it can hold several columns and directions,
        /// such as "Date DESC, Id". Unlike the constraint values, it is not bound as a parameter.
        /// </summary>
        public TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy)
        {
            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName);

            (string whereClause, List<IDbDataParameter> parameters) = GetWhereClause(constraints);
            query.AppendLine(whereClause);

            // If the constraints are empty, the text is "SELECT Id FROM T" followed by a line
            // break and " ORDER BY ...". The break from AppendLine is only whitespace.
            query.AppendFormat(" ORDER BY {0}",  orderBy);

            List<TableEntry> ids;
            using (IDbConnection connection = GetConnection()) {
                ids = ReadIds(query.ToString(), parameters, connection);
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Sorts by column names given at run time without writing those names into the SQL. For
        /// each sort column it emits one CASE per persistable property of TO. Only the CASE whose
        /// lowered property name equals the bound column name yields values. The others yield NULL
        /// for every row and so leave the order unchanged. A name that matches no property sorts
        /// nothing.
        /// </summary>
        public TableEntry[] GetEntriesOrdered<TO>(Dictionary<string, object> constraints, List<SortColumn> sortColumns)
        {
            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName);

            (string whereClause, List<IDbDataParameter> parameters) = GetWhereClause(constraints);
            query.Append(whereClause);

            // With null or empty sortColumns, no ORDER BY is added and rows come back in whatever
            // order the database returns them.
            if (sortColumns != null && sortColumns.Any())
            {
                query.Append(" ORDER BY ");

                for (int i = 0; i < sortColumns.Count; i++)
                {
                    // The column name is bound as @sortedColumnN and lowered, because the CASE
                    // branches compare it against lowered property names. Binding it keeps the
                    // caller's text out of the statement.
                    parameters.Add(_typeHelper.GetParameter(string.Format("@sortedColumn{0}", i), sortColumns[i].ColumnName.ToLower()));

                    // Keeps the properties that carry no NotPersistableAttribute. These are the
                    // ones expected to exist as columns. A non-persistable property would give a
                    // CASE that names a column the table may not have.
                    var properties = typeof(TO).GetProperties().Where(
                        p => !p.CustomAttributes.Any() ||
                                p.CustomAttributes.All(
                                    ca => ca.AttributeType != typeof(NotPersistableAttribute))).ToArray();

                    for (int j = 0; j < properties.Length; j++)
                    {
                        // Example: sort column "Date" DESC at index 0, with properties Id and
                        // Date, gives "CASE WHEN @sortedColumn0 = 'id' THEN id END DESC, CASE WHEN
                        // @sortedColumn0 = 'date' THEN date END DESC". Only the date branch is
                        // non-null.
                        query.AppendFormat("CASE WHEN @sortedColumn{2} = '{0}' THEN {0} END {1}", properties[j].Name.ToLower(), sortColumns[i].SortDirection, i);

                        if (j + 1 < properties.Length)
                        {
                            query.Append(", ");
                        }
                    }
                    
                    // Separates the CASE groups of consecutive sort columns. A separator is added
                    // only between groups, so the list never ends with a comma.
                    if (i + 1 < sortColumns.Count)
                    {
                        query.Append(", ");
                    }
                }
            }
            
            List<TableEntry> ids;
            using (IDbConnection connection = GetConnection()) {
                ids = ReadIds(query.ToString(), parameters, connection);
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Turns each key/value pair into a DbConstraint with only Name and Value set. Operator and
        /// CollatingSequence keep whatever DbConstraint starts them as. Unlike a dictionary, the
        /// pair list can hold the same column twice, and each pair becomes its own condition.
        /// </summary>
        public IEnumerable<TO> GetObjectsDeferred<TO>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
            {
                // A null list becomes an empty constraint list. The core overload then builds no
                // WHERE clause, and every row is returned.
                return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);;
            }

            List<DbConstraint> dbConstraints = new List<DbConstraint>();

            foreach (var constraint in constraints)
            {
                dbConstraints.Add(new DbConstraint()
                {
                    Name = constraint.Key,
                    Value = constraint.Value
                });
            }

            return GetObjectsDeferred<TO>(dbConstraints, paging, useOrOperator, -1);
        }
        /// <summary>
        /// Dictionary form of the pair overload. Each key becomes one DbConstraint whose value is
        /// looked up again through the indexer while the list is built.
        /// </summary>
        public IEnumerable<TO> GetObjectsDeferred<TO>(Dictionary<string, object> constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints is null)
            {
                return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);
            }
            return GetObjectsDeferred<TO>(constraints.Keys.Select(i => new DbConstraint()
            {
                Name = i,
                Value = constraints[i]
            }).ToList(), paging, useOrOperator, -1);
        }

        /// <summary>
        /// Streams rows of the table as new TO objects. Because this is an iterator method, nothing
        /// runs until the caller starts enumerating: no connection, no command, no parameter
        /// binding. The connection then stays open until enumeration ends or the enumerator is
        /// disposed. SQL errors therefore appear during enumeration, not when this method returns.
        /// </summary>
        public IEnumerable<TO> GetObjectsDeferred<TO>(List<DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            StringBuilder query = new StringBuilder();
            query.Append(string.Format("SELECT * FROM {0}", _tableName));

            // constraints must not be null here. The wrapper overloads swap null for an empty
            // list, and an empty list simply omits the WHERE clause.
            if (constraints.Count > 0)
            {
                query.Append(" WHERE ");

                var currentPrefix = string.Empty;
                var collatingSequence = string.Empty;

                int paramCounter = 1;
                foreach (var constraint in constraints)
                {
                    query.Append(currentPrefix);

                    // A collation is added only for SQLite and only when the constraint names one.
                    // For any other database type, collatingSequence stays empty for the whole
                    // loop.
                    if (_dbType == CmtDbType.Sqlite)
                    {
                        collatingSequence = string.IsNullOrEmpty(constraint.CollatingSequence) ? string.Empty : $" COLLATE {constraint.CollatingSequence}";
                    }

                    // Example: Name "Subject", Operator "=" and CollatingSequence "NOCASE" give
                    // "Subject=@value1 COLLATE NOCASE". Operator is pasted in as-is, so it must
                    // hold the comparison symbol itself.
                    query.Append($"{constraint.Name}{constraint.Operator}@value{paramCounter}{collatingSequence}");
                    // All conditions are joined by one connector. useOrOperator true gives A OR B
                    // OR C, and false gives A AND B AND C. The two cannot be mixed in one call.
                    currentPrefix = useOrOperator ? " OR " : " AND ";
                    parameters.Add(_typeHelper.GetParameter($"@value{paramCounter}", constraint.Value));

                    paramCounter++;
                }
            }

            // Builds the same CASE-per-property ordering as GetEntriesOrdered<TO>. The column name
            // is bound as @sortedColumnN and compared with each lowered persistable property name
            // of TO.
            if (paging != null && paging.SortColumns.Any())
            {
                query.Append(" ORDER BY ");

                for (int i = 0; i < paging.SortColumns.Count; i++)
                {
                    parameters.Add(_typeHelper.GetParameter(string.Format("@sortedColumn{0}", i), paging.SortColumns[i].ColumnName.ToLower()));

                    var properties = typeof(TO).GetProperties().Where(
                        p => !p.CustomAttributes.Any() ||
                                p.CustomAttributes.All(
                                    ca => ca.AttributeType != typeof(NotPersistableAttribute))).ToArray();
                    for (int j = 0; j < properties.Length; j++)
                    {
                        query.AppendFormat("CASE WHEN @sortedColumn{2} = '{0}' THEN {0} END {1}", properties[j].Name.ToLower(), paging.SortColumns[i].SortDirection, i);

                        if (j + 1 < properties.Length)
                        {
                            query.Append(", ");
                        }
                    }

                    if (i + 1 < paging.SortColumns.Count)
                    {
                        query.Append(", ");
                    }
                }
            }

            // Paging is added only when both PageSize and PageNumber have values. It comes after
            // ORDER BY because LIMIT and OFFSET must end the statement.
            if (paging?.PageSize != null && paging?.PageNumber != null)
            {
                if (_dbType != CmtDbType.Sqlite)
                {
                    // Any database type other than SQLite fails here before a connection is
                    // opened.
                    throw new NotImplementedException("Paging only works for SQLITE DB.");
                }

                query.Append(" LIMIT @pageSize OFFSET @skip");

                parameters.Add(_typeHelper.GetParameter("@pageSize", paging.PageSize));
                // PageNumber is zero-based. With PageSize 50, page 0 gives OFFSET 0 and page 2
                // gives OFFSET 100, that is, rows 101 to 150.
                parameters.Add(_typeHelper.GetParameter("@skip", paging.PageSize * paging.PageNumber));
            }

            using (IDbConnection connection = GetConnection())
            using (IDbCommand command = _typeHelper.GetCommand())
            {
                try
                {
                    command.Connection = connection;
                    command.CommandText = query.ToString();
                    if (commandTimeout != -1)
                    {
                        command.CommandTimeout = 1200;
                    }
                    foreach (IDbDataParameter dbDataParameter in parameters)
                    {
                        command.Parameters.Add(dbDataParameter);
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row gets a fresh TO. SetRowValues copies the reader's columns
                            // into it before the object is yielded, so the caller can keep the
                            // objects after enumeration ends.
                            TO to = new TO();
                            SetRowValues(to, reader);
                            yield return to;
                        }
                        reader.Close();
                    }
                }
                finally
                {
                    // Detaches the parameter objects from this command even when reading fails or
                    // the caller stops enumerating early.
                    command.Parameters.Clear();
                }
            }

        }

        /// <summary>
        /// Same pair-to-constraint conversion as the deferred overload. The result is then loaded
        /// in full by the list-based GetObjects.
        /// </summary>
        public List<TO> GetObjects<TO>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
            {
                return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);;
            }

            List<DbConstraint> dbConstraints = new List<DbConstraint>();

            foreach (var constraint in constraints)
            {
                dbConstraints.Add(new DbConstraint()
                {
                    Name = constraint.Key,
                    Value = constraint.Value
                });
            }

        return GetObjects<TO>(dbConstraints, paging, useOrOperator, commandTimeout);;
        }
        
        /// <summary>
        /// Dictionary form. A null dictionary yields every row of the table, and otherwise each key
        /// is matched with the core overload's operator.
        /// </summary>
        public List<TO> GetObjects<TO>(Dictionary<string, object> constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints is null)
            {
                return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);
            }
            return GetObjects<TO>(constraints.Keys.Select(i => new DbConstraint()
            {
                Name = i,
                Value = constraints[i]
            }).ToList(), paging, useOrOperator, commandTimeout);
        }

        /// <summary>
        /// Loads all matching rows inside RetryExecuter. ToList forces the deferred query to run
        /// completely inside the retried lambda. The connection is therefore opened, read and
        /// disposed within one attempt, and a failed attempt starts again from an empty result.
        /// </summary>
        public List<TO> GetObjects<TO>(List<DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            return RetryExecuter.Execute(() =>
                {
                    try
                    {
                        return GetObjectsDeferred<TO>(constraints, paging, useOrOperator, commandTimeout).ToList();
                    }
                    catch (SQLiteException ex)
                    {
                        // On a SQLite generic error, EnsureTable runs first so the table exists
                        // for a later attempt. Only a "no such table:" message is rethrown as
                        // ImmediateRetryIgnoreErrorException. Any other generic error, and any
                        // other SQLite error code, is rethrown unchanged.
                        if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                        {
                            EnsureTable();
                            if (ex.Message.Contains("no such table:"))
                            {
                                // Allow retry
                                throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                            }
                        }
                        throw;
                    }
                }, "Database get objects");
        }

        public List<TO> GetObjectsByCustomQuery<TO>(string query, Dictionary<string, object> parameters) where TO : new()
        {
            return RetryExecuter.Execute(() =>
                {
                    try
                    {
                            // The local function builds a new list, command and parameter objects
                            // on each call, so a retried attempt never sees rows or bindings from
                            // a failed one.
                            return GetCustomQueryOutput();
                    }
                    catch (SQLiteException ex)
                    {
                        if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                        {
                            EnsureTable();
                            if (ex.Message.Contains("no such table:"))
                            {
                                // Allow retry
                                throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                            }
                        }
                        throw;
                    }
                }, "Database get objects");

            List<TO> GetCustomQueryOutput()
            {
                List<TO> objects = new List<TO>();
                using (IDbCommand dbcmd = _typeHelper.GetCommand())
                {
                    try
                    {
                        // The command's connection and the using variable are assigned in one
                        // expression. The connection the command uses is therefore the one
                        // disposed when the block ends.
                        using (IDbConnection connection = dbcmd.Connection = GetConnection())
                        {
                            dbcmd.CommandText = query;
                            if (parameters != null)
                            {
                                foreach (var parameter in parameters)
                                {
                                    dbcmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                                }
                            }
                            using (IDataReader reader = dbcmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    TO obj = new TO();
                                    SetRowValues(obj, reader);
                                    objects.Add(obj);
                                }
                                reader.Close();
                            }
                        }
                    }
                    finally
                    {
                        dbcmd.Parameters.Clear();
                    }
                }
                return objects;
            }
        }

        /// <summary>
        /// Returns the primary key of every row with no filter. It goes through ReadIds, so it gets
        /// the same retry and missing-table handling.
        /// </summary>
        public TableEntry[] GetAllEntries()
        {
            List<TableEntry> ids;
            using (IDbConnection connection = GetConnection())
            {
                string query = string.Format("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName );
                ids = ReadIds(query, new List<IDbDataParameter>(), connection);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Returns keys of rows where column name equals value. name is written into the SQL
        /// unquoted and must be a real column. The ORDER BY uses that same column.
        /// </summary>
        public TableEntry[] GetEntries(string name, string value)
        {
            List<TableEntry> ids;
            string query = string.Format("SELECT {0} FROM {1} WHERE {2}=@value1 ORDER BY {2}", _normalizedPrimaryKeyName, _tableName, name);
            List<IDbDataParameter> parameters = new List<IDbDataParameter> { _typeHelper.GetParameter("@value1", value) };
            using (IDbConnection connection = GetConnection())
            {
                ids = ReadIds(query, parameters, connection);
            }
            return ids.ToArray();
        }

        public TableEntry[] GetEntries(string name, string value, string name2, string value2)
        {
            List<TableEntry> ids;
            string query = string.Format("SELECT {0} FROM {1} WHERE {2}=@value1 AND {3}=@value2 ORDER BY {2}", _normalizedPrimaryKeyName, _tableName, name, name2);
            List<IDbDataParameter> parameters = new List<IDbDataParameter> { _typeHelper.GetParameter("@value1", value), _typeHelper.GetParameter("@value2", value2) };
            using (IDbConnection connection = GetConnection())
            {
                ids = ReadIds(query, parameters, connection);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Runs a key query on a connection the caller owns, and leaves it open. The same parameter
        /// objects are reused on every retry attempt. That is why each attempt clears them from its
        /// command in the finally block: they must be detached before the next command adds them
        /// again.
        /// </summary>
        private List<TableEntry> ReadIds(string query, IEnumerable<IDbDataParameter> parameters, IDbConnection connection)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    List<TableEntry> ids = new List<TableEntry>();
                    using (IDbCommand dbcmd = _typeHelper.GetCommand())
                    {
                        try
                        {
                            dbcmd.Connection = connection;
                            dbcmd.CommandText = query;
                            // Each attempt gets 120 seconds before the provider raises a timeout.
                            dbcmd.CommandTimeout = 120;
                            foreach (IDbDataParameter parameter in parameters)
                            {
                                dbcmd.Parameters.Add(parameter);
                            }

                            using (IDataReader reader = dbcmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // The first selected column is read as a string, so the key
                                    // column must hold text. The Size field is left at its default
                                    // here.
                                    TableEntry tableEntry = new TableEntry()
                                    {
                                        Id = reader.GetString(0)
                                    };
                                    ids.Add(tableEntry);
                                }
                                reader.Close();
                            }
                        }
                        finally
                        {
                            dbcmd.Parameters.Clear();
                        }
                    }

                    return ids;
                }
                catch (SQLiteException ex)
                {
                    if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        EnsureTable();
                        if (ex.Message.Contains("no such table:"))
                        {
                            // Allow retry
                            throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                        }
                    }
                    throw;
                }
            }, "Database read IDs");
        }

        public TableEntry[] GetEntries(string name, string messageSize, string value)
        {
            return RetryExecuter.Execute(() =>
                {
                    try
                    {
                        using (IDbConnection connection = GetConnectionInternal())
                        {
                            // Example: name "FolderId", messageSize "Bytes", key Id and table Mail
                            // give "SELECT Id,Bytes FROM Mail WHERE FolderId=@value".
                            string query = string.Format("SELECT {0},{1} FROM {2} WHERE {3}=@value", _normalizedPrimaryKeyName, messageSize, _tableName, name);
                            List<TableEntry> ids = new List<TableEntry>();

                            using (IDbCommand dbcmd = _typeHelper.GetCommand())
                            {
                                try
                                {
                                    dbcmd.CommandText = query;
                                    dbcmd.Connection = connection;
                                    dbcmd.CommandTimeout = 120;
                                    dbcmd.Parameters.Add(_typeHelper.GetParameter("@value", value));
                                    using (IDataReader reader = dbcmd.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            TableEntry tableEntry = new TableEntry()
                                            {
                                                Id = reader.GetString(0),
                                                Size = reader.GetInt32(1)
                                            };
                                            ids.Add(tableEntry);
                                        }

                                        reader.Close();
                                    }
                                }
                                finally
                                {
                                    dbcmd.Parameters.Clear();
                                }
                            }

                            return ids.ToArray();
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                        {
                            EnsureTable();
                            if (ex.Message.Contains("no such table:"))
                            {
                                // Allow retry
                                throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                            }
                        }
                        throw;
                    }
                }, "Database get enties");
        }

        /// <summary>
        /// Reads the Id, InternalSubject and InternalDate of one message by key. It returns null
        /// when no row matches.
        /// </summary>
        public PartialMailEntry GetPartialMailEntry(string id)
        {
            return RetryExecuter.Execute(
                () =>
            {
                try
                {
                    using (IDbConnection connection = GetConnectionInternal())
                    using (IDbCommand dbcmd = _typeHelper.GetCommand())
                    {
                        dbcmd.Connection = connection;
                        // This query always targets the InternalMailMessage table, whatever table
                        // this instance is mapped to.
                        dbcmd.CommandText = "SELECT Id, InternalSubject, InternalDate FROM InternalMailMessage WHERE Id=@value";
                        dbcmd.Parameters.Add(_typeHelper.GetParameter("@value", id));

                        try
                        {
                            using (IDataReader reader = dbcmd.ExecuteReader())
                            {
                                PartialMailEntry entry = null;
                                // Only the first matching row is read. Subject is read with
                                // GetString and Date with GetDateTime, so those columns must hold
                                // text and a date.
                                if (reader.Read())
                                {
                                    entry = new PartialMailEntry()
                                    {
                                        Id = reader.GetString(0),
                                        Subject = reader.GetString(1),
                                        Date = reader.GetDateTime(2)
                                    };
                                }
                                reader.Close();
                                return entry;
                            }
                        }
                        finally
                        {
                            dbcmd.Parameters.Clear();
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        EnsureTable();
                        if (ex.Message.Contains(NO_SUCH_TABLE_ERROR))
                        {
                            // Allow retry
                            throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                        }
                    }
                    throw;
                }
            }, "Database get partial mail entry");
        }

        /// <summary>
        /// Deletes by primary key. It returns true when ExecuteCommand reports a non-zero count and
        /// false when no row had that key.
        /// </summary>
        public bool Delete(string value)
        {
            string query = string.Format("DELETE FROM {0} WHERE {1}=@value", _tableName, _normalizedPrimaryKeyName);
            List<IDbDataParameter> parameters = new List<IDbDataParameter> { _typeHelper.GetParameter("@value", value) };
            return ExecuteCommand(query, parameters) != 0;
        }

        public bool Delete(List<DbConstraint> constraints)
        {
            // An empty constraint list is rejected. Without this check, the statement would have
            // no WHERE clause and would delete every row.
            ThrowIf.Argument.IsEmpty(constraints, "constraints");
            StringBuilder query = new StringBuilder();
            query.Append(string.Format("DELETE FROM {0}", _tableName));
            (string whereClause, List<IDbDataParameter> parameters) = GetWhereClause(constraints);
            query.Append(whereClause);
            return ExecuteCommand(query.ToString(), parameters) != 0;
        }

        /// <summary>
        /// Deletes the listed keys in chunks of batchSize, all inside one transaction. Either every
        /// chunk commits or none does. The extra constraints narrow every chunk, and their
        /// parameters are bound again for each chunk's command.
        /// </summary>
        public void BulkDelete(IEnumerable<DbConstraint> constraints, IEnumerable<string> ids, int batchSize = 1000)
        {
            ThrowIf.Argument.IsEmpty(constraints, "constraints");
            ThrowIf.Argument.IsEmpty(ids, "ids");
            (string whereClause, List<IDbDataParameter> parameters) = GetWhereClause(constraints, false);

            using (IDbConnection connection = GetConnection())
            {
                using (IDbTransaction transaction = connection.BeginTransaction()) 
                {
                    foreach (var chunk in ids.ChunkItems(batchSize))
                    {
                        // Keys are written in as quoted literals with each single quote doubled.
                        // Because hasWhereClause is false, the constraint text starts with AND.
                        // Example: ids a and b'c with Status=2 give "DELETE FROM T WHERE Id IN
                        // ('a','b''c')  AND Status=@value1". A null id becomes ''.
                        string query = string.Format("DELETE FROM {0} WHERE {1} IN ('{2}') {3}", _tableName, _normalizedPrimaryKeyName, string.Join("','", chunk.Select(id => id?.Replace("'", "''"))), whereClause);
                        ExecuteCommand(connection, transaction, query, parameters);
                    }
                    // Commit happens only after the last chunk. An exception skips it, and
                    // disposing the uncommitted transaction rolls back the chunks already deleted.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Counts rows that match all constraints, joined with AND. A null or empty list counts the
        /// whole table. It returns 0 if the reader yields no row, and this path has no retry or
        /// EnsureTable handling.
        /// </summary>
        public int Count(List<DbConstraint> constraints)
        {
            StringBuilder query = new StringBuilder();
            query.Append(string.Format("SELECT COUNT(*) FROM {0}", _tableName));
            (string whereClause, List<IDbDataParameter> parameters) = GetWhereClause(constraints);
            query.Append(whereClause);

            using (IDbConnection connection = GetConnection())
            using (IDbCommand dbcmd = _typeHelper.GetCommand())
            {
                dbcmd.Connection = connection;
                dbcmd.CommandText = query.ToString();
                foreach (IDbDataParameter parameter in parameters) {
                    dbcmd.Parameters.Add(parameter);
                }
                try
                {
                    using (IDataReader reader = dbcmd.ExecuteReader())
                    {
                        int cnt = 0;
                        if (reader.Read())
                        {
                            cnt = reader.GetInt32(0);
                        }
                        reader.Close();
                        return cnt;
                    }
                }
                finally
                {
                    dbcmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Fills obj from the row whose primary key equals value, and returns false when no row
        /// matches. The retry description includes the object type and key, so failures can be
        /// traced to the lookup.
        /// </summary>
        public bool Load(object obj, string value)
        {
            return RetryExecuter.Execute(
                () =>
            {
                try
                {
                    using (IDbConnection connection = GetConnectionInternal())
                    {
                        return Load(_normalizedPrimaryKeyName, value, obj, connection);
                    }
                }
                catch (SQLiteException ex)
                {
                    if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        EnsureTable();
                        if (ex.Message.Contains(NO_SUCH_TABLE_ERROR))
                        {
                            // Allow retry
                            throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                        }
                    }
                    throw;
                }
            }, "Database load [" + obj.GetType().FullName + "], Constraint: " + _normalizedPrimaryKeyName + " = " + value);
        }

        private bool Load(string constraint, string value, object obj, IDbConnection connection)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1}=@value", _tableName, constraint);
            return ExecuteReader(value, obj, connection, query);
        }

        private bool ExecuteReader(string value, object obj, IDbConnection connection, string query)
        {
            bool loaded = false;

            using (IDbCommand dbcmd = _typeHelper.GetCommand())
            {
                try
                {
                    dbcmd.Connection = connection;
                    dbcmd.CommandText = query;
                    dbcmd.Parameters.Add(_typeHelper.GetParameter("@value", value));

                    using (IDataReader reader = dbcmd.ExecuteReader())
                    {
                        // Only the first matching row is copied into obj. The method returns true
                        // exactly when such a row existed, and obj is left untouched otherwise.
                        if (reader.Read())
                        {
                            loaded = true;
                            SetRowValues(obj, reader);
                        }
                        reader.Close();
                    }
                }
                finally
                {
                    dbcmd.Parameters.Clear();
                }
            }
            
            return loaded;
        }

        /// <summary>
        /// Returns a single column, name, of the row whose key matches obj. It returns null when
        /// there is no row and DBNull.Value when the column is SQL NULL, so callers must handle
        /// both.
        /// </summary>
        public object LoadSingleValue(string name, object obj)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using (IDbConnection connection = GetConnectionInternal())
                    {
                        string query = string.Format("SELECT {0} FROM {1} WHERE {2}=@constraint", name, _tableName, _normalizedPrimaryKeyName);
                        using (IDbCommand dbcmd = _typeHelper.GetCommand())
                        {
                            try
                            {
                                dbcmd.Connection = connection;
                                dbcmd.CommandText = query;
                                // GetParameter takes the key value from obj for the key column and
                                // names the parameter "constraint" to match @constraint in the
                                // query.
                                dbcmd.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));
                                using (IDataReader reader = dbcmd.ExecuteReader())
                                {
                                    object val = null;
                                    if (reader.Read())
                                    {
                                        val = reader[0];
                                    }
                                    reader.Close();
                                    return val;
                                }
                            }
                            finally
                            {
                                dbcmd.Parameters.Clear();
                            }
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                    {
                        EnsureTable();
                        if (ex.Message.Contains(NO_SUCH_TABLE_ERROR))
                        {
                            // Allow retry
                            throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                        }
                    }
                    throw;
                }
            }, "Database load single value");
        }

        /// <summary>
        /// Brings an existing table in line with the property map by adding missing columns and
        /// their indexes. It runs every change in one transaction. A table that does not exist yet
        /// is left for EnsureTable to create.
        /// </summary>
        public void CheckSchema()
        {
            // If the table does not exist then skip
            List<string> dbColumns = GetTableColumnNames(_tableName);
            // Both column queries return no rows for an unknown table, so an empty list is read as
            // "table absent" and the method stops.
            if (dbColumns.Count == 0)
            {
                return;
            }

            // Maps a multi-column index name to its member columns, keyed by position. SortedList
            // keeps them in key order, which becomes the column order of the index.
            var indexUpdatesColumns = new Dictionary<string, SortedList<int, string>>();
            var createList = new List<string>();

            IDbTransaction transaction = null;
            try
            {
                // Get list of columns that need to be added or updated
                var indexesToUpdate = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // These sets are case-insensitive, so index names that differ only in case are
                // treated as the same index. A name can land in both sets.
                var indexesToAdd = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var val in _propertyInfoMap.Values)
                {
                    // Column names from the database are lowered, so the property name is lowered
                    // too before the comparison.
                    if (!dbColumns.Contains(val.PropertyInfo.Name.ToLowerInvariant()))
                    {
                        // The column definition comes from the property info for the current
                        // database type. Example: it might give "ALTER TABLE Mail ADD Flags INT".
                        createList.Add(string.Format("ALTER TABLE {0} ADD {1}", _tableName, val.GetColumnCreateSql(_dbType, _tableName)));
                        if (val.HasIndex)
                        {
                            // Single-column indexes are named Property_Table_Index. Example: Flags
                            // on Mail gives "CREATE INDEX Flags_Mail_Index ON Mail (Flags);".
                            createList.Add(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({0});", val.PropertyInfo.Name, _tableName));
                        }

                        if (val.HasMultiColumnIndex)
                        {
                            // A newly added column that belongs to a multi-column index is
                            // recorded in indexesToUpdate.
                            CheckPropertyForMultiColumnIndex(val, indexUpdatesColumns, indexesToUpdate);
                        }
                    }
                    else if (val.HasMultiColumnIndex)
                    {
                        // A column that already exists but belongs to a multi-column index is
                        // recorded in indexesToAdd.
                        CheckPropertyForMultiColumnIndex(val, indexUpdatesColumns, indexesToAdd);
                    }
                }

                foreach (var columnsList in indexUpdatesColumns)
                {
                    if (columnsList.Value != null && columnsList.Value.Values.Count > 0)
                    {
                        // An index named in both sets has an existing member column and a newly
                        // added one. It is dropped and then recreated over the full column list.
                        // An index in only one set is just created.
                        if (indexesToAdd.Contains(columnsList.Key) && indexesToUpdate.Contains(columnsList.Key))
                        {
                            // The DROP INDEX syntax differs by database. SQLite takes only the
                            // index name, and SQL Server also needs "ON table".
                            createList.Add(string.Format(_dbType == CmtDbType.Sqlite ? "DROP INDEX {0}_{1}_Index;" : "DROP INDEX {0}_{1}_Index ON {1};", columnsList.Key, _tableName));
                            // Example: index FolderDate with columns {1: FolderId, 2: Date} on
                            // Mail gives "CREATE INDEX FolderDate_Mail_Index ON Mail
                            // (FolderId,Date);".
                            createList.Add(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({2});", columnsList.Key, _tableName, string.Join(",", columnsList.Value.Values)));
                        }
                        else
                        {
                            createList.Add(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({2});", columnsList.Key, _tableName, string.Join(",", columnsList.Value.Values)));
                        }
                    }
                }

                // Run all changes in a single transaction
                if (createList.Count > 0)
                {
                    using (IDbConnection dbConnection = GetConnection())
                    {
                        // Statements run in list order. Each ALTER TABLE comes before the indexes
                        // that use its new column.
                        transaction = dbConnection.BeginTransaction();
                        foreach (var create in createList)
                        {
                            ExecuteCommand(dbConnection, transaction, create, null);
                        }
                        transaction.Commit();
                        transaction.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Rollback errors are swallowed so they do not hide the failure that caused the
                // rollback. The DatabaseException carries only the original message text.
                if (transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (Exception)
                    {
                        // Ignore rollback exceptions
                    }
                }
                throw new DatabaseException(string.Format("Unable to update schema. {0}", ex.Message));
            }
        }

        private List<string> GetTableColumnNames(string tableName)
        {
            try
            {
                // The table name is placed inside single quotes in the query text, not bound as a
                // parameter.
                string query = _dbType == CmtDbType.Sqlite ? string.Format("PRAGMA table_info('{0}')", tableName): string.Format( "SELECT column_name,* FROM INFORMATION_SCHEMA.COLUMNS where table_name = '{0}'", tableName);
                string columnName = _dbType == CmtDbType.Sqlite ? "name": "column_name";
                using (IDbConnection connection = GetConnection())
                {
                    List<string> column = new List<string>();
                    using (IDbCommand dbcmd = _typeHelper.GetCommand())
                    {
                        dbcmd.Connection = connection;
                        dbcmd.CommandText = query;
                        using (IDataReader reader = dbcmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                column.Add(reader[columnName].ToString().ToLowerInvariant());
                            }
                            reader.Close();
                        }
                    }
                    return column;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a connection failure, is rethrown as DatabaseException
                // carrying only the message.
                throw new DatabaseException(string.Format("Unable to get column names. {0}", ex.Message));
            }
        }

        /// <summary>
        /// The tableName argument is used as the entire command text. columnName picks the result
        /// field to collect, and the caller owns the connection.
        /// </summary>
        private List<string> GetTableColumnNames(IDbConnection connection, string tableName, string columnName)
        {
            List<string> column = new List<string>();
            using (IDbCommand dbcmd = _typeHelper.GetCommand())
            {
                dbcmd.Connection = connection;
                dbcmd.CommandText = tableName;
                using (IDataReader reader = dbcmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        column.Add(reader[columnName].ToString().ToLowerInvariant());
                    }
                    reader.Close();
                }
            }
            return column;
        }

        /// <summary>
        /// Drops the whole database. For SQLite it deletes the data file, and for SQL Server it
        /// drops the named database. It returns true whenever no exception is thrown, including
        /// when nothing existed to remove.
        /// </summary>
        public static bool RemoveDatabase(CmtDbType dbType, string connectionString, string appName)
        {
            bool removed = false;
            using (IDbConnection connection = DbTypeHelperFactory.Get(dbType).GetConnection())
            {
                string sql = null;
                if (dbType == CmtDbType.Sqlite)
                {
                    // Pooled SQLite connections can keep the data file open, and clearing them
                    // lets File.Delete succeed.
                    SQLiteConnection.ClearAllPools();

                    // The file path comes from the connection string. An empty path or a missing
                    // file leaves nothing to delete.
                    string dataSource = StringUtil.GetDataLocation(connectionString, DatabaseProvider.NotSet);
                    if (!string.IsNullOrEmpty(dataSource) && File.Exists(dataSource))
                    {
                        File.Delete(dataSource);
                    }
                }
                else
                {
                    // appName is escaped twice for its two uses. Single quotes are doubled for the
                    // string literal, and ] is doubled for the bracketed identifier. Example:
                    // a]b'c becomes 'a]b''c' and [a]]b'c].
                    string literalName = (appName ?? string.Empty).Replace("'", "''");
                    string quotedName = (appName ?? string.Empty).Replace("]", "]]");
                    sql = string.Format("if exists(select * from sys.databases where name = '{0}') drop database [{1}]", literalName, quotedName);
                    // SQL Server refuses to drop a database that has open sessions, so pooled
                    // connections to it are cleared first.
                    System.Data.SqlClient.SqlConnection.ClearAllPools();

                    // The drop is issued from master, because a session cannot drop its own
                    // current database. Pooling=false keeps this connection out of the pool.
                    connection.ConnectionString = connectionString + ";Initial Catalog=master;Pooling=false";
                    connection.Open();

                    using (IDbCommand dbcmd = DbTypeHelperFactory.Get(dbType).GetCommand(connection, sql, null))
                    {
                        dbcmd.ExecuteNonQuery();
                    }
                }
                removed = true;
            }
            return removed;
        }

        /// <summary>
        /// Creates the database only if it is missing. For SQLite this means an empty file at the
        /// data source path. For SQL Server it means CREATE DATABASE followed by turning AUTO_CLOSE
        /// off. It returns true whenever no exception is thrown, whether or not anything was
        /// created.
        /// </summary>
        public static bool CreateDatabase(CmtDbType dbType, string connectionString, string appName)
        {
            bool created = false;
            using (IDbConnection connection = DbTypeHelperFactory.Get(dbType).GetConnection(connectionString))
            {
                if (connection is SQLiteConnection)
                {
                    string dataSource = StringUtil.GetDataLocation(connectionString, DatabaseProvider.NotSet);
                    if (!string.IsNullOrEmpty(dataSource) && !File.Exists(dataSource))
                    {
                        SQLiteConnection.CreateFile(dataSource);
                    }
                }
                else
                {
                    string literalName = (appName ?? string.Empty).Replace("'", "''");
                    string quotedName = (appName ?? string.Empty).Replace("]", "]]");
                    // The IF NOT EXISTS guard makes repeated calls harmless. The name uses the
                    // same quote and bracket escaping as RemoveDatabase.
                    string sql = string.Format("IF NOT EXISTS(SELECT * FROM sys.databases WHERE NAME = '{0}') BEGIN CREATE DATABASE [{1}]; ALTER DATABASE [{1}] SET AUTO_CLOSE OFF; END", literalName, quotedName);

                    connection.Open();
                    using (IDbCommand dbcmd = DbTypeHelperFactory.Get(dbType).GetCommand(connection, sql, null))
                    {
                        dbcmd.ExecuteNonQuery();
                    }
                }
                created = true;
            }
            return created;
        }

        /// <summary>
        /// Answers by primary key only, so other property values of obj play no part.
        /// </summary>
        public bool Exists(object obj)
        {
            return ExistsByPrimaryKey(obj);
        }

        /// <summary>
        /// Insert-only save: on SQLite an existing row with the same key is left as it is.
        /// </summary>
        public bool Save(object obj, IDbConnection connection = null)
        {
            return Save(obj, false, connection);
        }

        public void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field)
        {
            if (objects == null || objects.Count == 0) return;

            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            StringBuilder query = new StringBuilder();

            int paramCounter = 0;
            // The index i gives each row's key parameter a unique name, @f0, @f1 and so on.
            foreach (var pk in objects.Keys.Select((k, i) => new { k, i }))
            {
                query.Append(string.Format("UPDATE {0} SET ", _tableName));

                var endMark = "";

                foreach (var attribute in objects[pk.k].Keys)
                {
                    var value = objects[pk.k][attribute];

                    query.Append(endMark);

                    // A null value is written as NULL in the SQL, not bound.
                    if (value == null)
                    {
                        query.Append(string.Format("{0} = NULL", attribute));
                    }
                    else
                    {
                        var type = value.GetType().Name;
                        // Blank strings are written into the statement as quoted text. Every
                        // other value is bound as a parameter.
                        if (type == "String" || type == "List`1")
                        {
                            if (string.IsNullOrWhiteSpace(value.ToString()))
                            {
                                query.Append($"{attribute} = '{value}'");
                            }
                            else
                            {
                                query.Append($"{attribute} = @p{paramCounter.ToString()}");
                                parameters.Add(GetParameterWithValue(attribute, "p" + paramCounter.ToString(), value));
                                paramCounter++;
                            }
                        }
                        else
                        {
                            // Example: {"k1": {A: 5, B: null}} with field Id gives "UPDATE T SET A
                            // = @p0,B = NULL WHERE Id = @f0;", with @p0=5 and @f0="k1".
                            query.Append($"{attribute} = @p{paramCounter.ToString()}");
                            parameters.Add(GetParameterWithValue(attribute, "p" + paramCounter.ToString(), value));
                            paramCounter++;
                        }
                    }
                    endMark = ",";
                }
                query.Append($" WHERE {field} = @f{pk.i};");
                parameters.Add(GetParameterWithValue(field, "f" + pk.i, pk.k));
            }
            ExecuteCommand(query.ToString(), parameters);
        }

        public void BulkUpdate(Dictionary<string, object> valuesToSet, string field = null, string value = null)
        {
            if (valuesToSet == null || valuesToSet.Count == 0) return;

            StringBuilder query = new StringBuilder();
            query.Append(string.Format("UPDATE {0} SET ", _tableName));
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            string separator = "";
            foreach (var attribute in valuesToSet.Keys)
            {
                query.Append(separator);
                query.Append(string.Format("{0}=@{0}", attribute));
                separator = ",";
                IDbDataParameter parameter = GetParameterWithValue(attribute, attribute, valuesToSet[attribute]);
                if (parameter != null)
                {
                    parameters.Add(parameter);
                }
            }

            // With field null there is no WHERE clause, and the update applies to the whole table.
            // The key parameter is named @f plus the field name so it cannot clash with a SET
            // parameter of the same column.
            if(field != null)
            {
                query.Append($" WHERE {field} = @f{field}");
                //Now set the where clause parameter
                parameters.Add(GetParameterWithValue(field, "f" + field, value));
            }
            ExecuteCommand(query.ToString(), parameters);
        }

        /// <summary>
        /// Inserts many rows, each given as a column-to-value dictionary. On SQLite every row
        /// becomes an INSERT OR REPLACE inside one transaction. On SQL Server the rows are
        /// collected in a DataTable and sent with SqlBulkCopy.
        /// </summary>
        public void BulkInsert(List<Dictionary<string, object>> objects)
        {
            if (_dbType == CmtDbType.Sqlite)
            {
                // The table is created first if needed, so the inserts do not fail on a missing
                // table.
                EnsureTable();
                List<string> columns = new List<string>();
                foreach (CmtPropertyInfo val in _propertyInfoMap.Values)
                {
                    columns.Add(val.PropertyInfo.Name);
                }

                using (IDbConnection dbConnection = GetConnection())
                {
                    IDbTransaction transaction = dbConnection.BeginTransaction();
                    try
                    {
                        foreach (var row in objects)
                        {
                            var parameters = new List<IDbDataParameter>();
                            foreach (var value in row)
                            {
                                parameters.Add(GetParameterWithValue(value.Key, value.Key, value.Value));
                            }

                            // The column list covers every mapped property, while parameters are
                            // bound only for the keys present in this row. The statement text is
                            // the same for each row.
                            string create = $"INSERT OR REPLACE INTO {_tableName} ({GetColumns(columns)}) VALUES ({GetColumns(columns, "@")})";
                            ExecuteCommand(dbConnection, transaction, create, parameters);
                        }
                        // Rows become visible only at commit. If any row throws, the finally block
                        // disposes the uncommitted transaction, which rolls back every earlier
                        // row.
                        transaction.Commit();
                    }
                    finally
                    {
                        transaction.Dispose();
                    }
                }
            }
            else
            {
                using (DataTable parameters = new DataTable(_tableName + "Temp"))
                {

                    foreach (CmtPropertyInfo property in _propertyInfoMap.Values)
                    {
                        // Each mapped property becomes a DataTable column of its resolved type.
                        // Columns a row does not set stay DBNull.
                        parameters.Columns.Add(property.PropertyInfo.Name, property.ResolvedType);
                    }

                    foreach (var row in objects)
                    {
                        var newRow = parameters.NewRow();

                        foreach (var value in row.Keys)
                        {
                            // Each value goes through GetParameterWithValue, so the value stored
                            // in the DataTable is the same converted form the parameterised path
                            // would bind.
                            var param = GetParameterWithValue(value, value, row[value]);

                            if (param != null)
                            {
                                newRow[value] = param.Value;
                            }
                        }
                        parameters.Rows.Add(newRow);
                    }

                    // The whole copy runs inside RetryExecuter. A retry sends the entire DataTable
                    // again.
                    RetryExecuter.Execute(() =>
                    {
                        using (var bulkCopy = new System.Data.SqlClient.SqlBulkCopy(_connectionString))
                        {
                            bulkCopy.BulkCopyTimeout = 60;
                            // Rows go to the server in batches of 500, and each copy has 60
                            // seconds before it times out. Columns are mapped by name, so
                            // DataTable and table column names must match.
                            bulkCopy.BatchSize = 500;
                            foreach (DataColumn colData in parameters.Columns)
                            {
                                bulkCopy.ColumnMappings.Add(colData.ColumnName, colData.ColumnName);
                            }
                            bulkCopy.DestinationTableName = _tableName;
                            bulkCopy.WriteToServer(parameters);
                        }
                    }, "Bulk SQL insert");
                }
            }
        }
            
        /// <summary>
        /// Inserts one row per id. Every row gets the same column values: columns named in values
        /// take those values, and every other non-key column takes its value from
        /// defaultValuesObject.
        /// </summary>
        public void BulkInsert(List<string> ids, Dictionary<string, object> values, object defaultValuesObject)
        {
            if (_dbType == CmtDbType.Sqlite)
            {
                EnsureTable();

                var parameters = new List<IDbDataParameter>();
                var allValueColumns = new HashSet<string>(values.Keys);
                allValueColumns.Add(_primaryKeyName);
                List<string> columns = new List<string>();
                

                foreach (CmtPropertyInfo val in _propertyInfoMap.Values)
                {
                    columns.Add(val.PropertyInfo.Name);
                    // The key column is skipped here because its parameter is added separately.
                    if (_primaryKeyName != val.PropertyInfo.Name)
                    {
                        // allValueColumns holds the keys of values plus the key column. Since the
                        // key is skipped above, this test means "was this column supplied in
                        // values".
                        parameters.Add(!allValueColumns.Contains(val.PropertyInfo.Name) 
                            ? GetParameter(val.PropertyInfo.Name, val.PropertyInfo.Name, defaultValuesObject) 
                            : GetParameterWithValue(val.PropertyInfo.Name, val.PropertyInfo.Name, values[val.PropertyInfo.Name]));
                    }
                }
                // The key parameter is put at index 0 on purpose. The loop below overwrites
                // parameters[0] with each id and reuses all the other parameters unchanged.
                parameters.Insert(0, GetParameterWithValue(_primaryKeyName, _primaryKeyName, string.Empty));

                using (IDbConnection dbConnection = GetConnection())
                {
                    IDbTransaction transaction = dbConnection.BeginTransaction();
                    try
                    {
                        foreach (string id in ids)
                        {
                            // Example: ids [a, b] run the same INSERT OR REPLACE twice. Only the
                            // key parameter changes, from a to b, so an existing row with that key
                            // is replaced.
                            parameters[0] = GetParameterWithValue(_primaryKeyName, _primaryKeyName, id);
                            string create = $"INSERT OR REPLACE INTO {_tableName} ({GetColumns(columns)}) VALUES ({GetColumns(columns, "@")})";
                            ExecuteCommand(dbConnection, transaction, create, parameters);
                        }
                        transaction.Commit();
                    }
                    finally
                    {
                        transaction.Dispose();
                    }
                }
            }
            else
            {
                using (DataTable parameters = new DataTable(_tableName + "Temp"))
                {
                    try
                    {
                        var defaultValues = new Dictionary<string, object>();
                        var allValueColumns = new HashSet<string>(values.Keys);
                        allValueColumns.Add(_primaryKeyName);
                        foreach (CmtPropertyInfo property in _propertyInfoMap.Values)
                        {
                            parameters.Columns.Add(property.PropertyInfo.Name, property.ResolvedType);
                            // Default values are read from defaultValuesObject once, before the
                            // loop, and then copied into every row.
                            if (!allValueColumns.Contains(property.PropertyInfo.Name))
                            {
                                defaultValues.Add(property.PropertyInfo.Name, GetParameter(property.PropertyInfo.Name, property.PropertyInfo.Name, defaultValuesObject).Value);
                            }
                        }

                        foreach (string id in ids)
                        {
                            var row = parameters.NewRow();
                            // The key goes into the column named _primaryKeyName. The values and
                            // defaults follow, converted the same way as on the SQLite path.
                            row[_primaryKeyName] = id;

                            foreach (var value in values.Keys)
                            {
                                row[value] = GetParameterWithValue(value, value, values[value]).Value;
                            }

                            foreach (var value in defaultValues.Keys)
                            {
                                row[value] = defaultValues[value];
                            }

                            parameters.Rows.Add(row);
                        }

                        // Unlike the other BulkInsert, this copy does not run inside
                        // RetryExecuter. It uses the same batch size, timeout and name-based
                        // column mapping.
                        using (var bulkCopy = new System.Data.SqlClient.SqlBulkCopy(_connectionString))
                        {
                            bulkCopy.BulkCopyTimeout = 60;
                            bulkCopy.BatchSize = 500;
                            foreach (DataColumn colData in parameters.Columns)
                            {
                                bulkCopy.ColumnMappings.Add(colData.ColumnName, colData.ColumnName);
                            }
                            bulkCopy.DestinationTableName = _tableName;
                            bulkCopy.WriteToServer(parameters);
                        }
                    }
                    finally
                    {
                        parameters.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the table if it exists and has EnsureTable create it again. All rows are lost.
        /// </summary>
        public void Recreate()
        {
            if (Exists())
            {
                string query = string.Format(CultureInfo.InvariantCulture, "DROP TABLE {0}", _tableName);
                ExecuteCommand(query, new List<IDbDataParameter>(), null);
            }
            EnsureTable();
        }

        /// <summary>
        /// Single-column form of the dictionary overload below.
        /// </summary>
        public void SaveSingleObject(object obj, string name, object value)
        {
            this.SaveSingleObject(obj, new Dictionary<string, object>
            {
                {name, value}
            });
        }

        /// <summary>
        /// Writes the whole object. When allowUpdate is false, a row that already has the key is
        /// not touched. On SQLite it returns true when a write was issued. On SQL Server it returns
        /// whether ExecuteCommand reported a positive count.
        /// </summary>
        public bool Save(object obj, bool allowUpdate, IDbConnection connection = null)
        {
            // Every mapped property is bound with no prefix, so the names match the "@" column
            // list that GetColumns builds.
            List<IDbDataParameter> parameters = GetParameterCollection(obj, "");

            switch (_dbType)
            {                
                case CmtDbType.Sqlite:
                    // The existence check and the insert are separate commands. With allowUpdate
                    // true, the check is skipped and INSERT OR REPLACE overwrites any row with the
                    // same key.
                    if (allowUpdate || !ExistsByPrimaryKey(obj))
                    {
                        string create = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})",  _tableName, GetColumns(), GetColumns("@"));
                        ExecuteCommand(create, parameters, connection);
                        return true;
                    }
                    // The row already exists and updates are not allowed, so the method falls
                    // through to return false.
                    break;
                case CmtDbType.SqlServer:
                    string create2 = string.Empty;
                    if (allowUpdate)
                    {
                        // Update first, and insert only when @@ROWCOUNT shows the UPDATE touched
                        // no row. Both steps run in one transaction at READ COMMITTED.
                        create2 = $"SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                                $"BEGIN TRANSACTION;\r\n" +
                                $"UPDATE {_tableName} SET {GetUpdateColumns()} WHERE {_normalizedPrimaryKeyName}=@constraint1;\r\n" +
                                $"IF @@ROWCOUNT = 0\r\n" +
                                $"BEGIN\r\n" +
                                $"   INSERT INTO {_tableName} ({GetColumns()}) VALUES ({GetColumns("@")});\r\n" +
                                $"END\r\n" +
                                $"COMMIT TRANSACTION;";
                    }
                    else
                    {
                        // Insert only when no row has the key. Otherwise nothing is written, and
                        // the reported count is expected to be zero, which makes the method return
                        // false.
                        create2 = $"SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                                $"BEGIN TRANSACTION;\r\nIF NOT EXISTS (SELECT {_normalizedPrimaryKeyName} FROM {_tableName} WHERE {_normalizedPrimaryKeyName} = @constraint1)\r\n" +
                                $"BEGIN\r\n" +
                                $"\tINSERT INTO {_tableName} ({GetColumns()}) VALUES({GetColumns("@")});\r\n" +
                                $"END\r\n" +
                                $"COMMIT TRANSACTION;";
                    }

                    // The key is bound separately as @constraint1 for the WHERE and NOT EXISTS
                    // tests. The column parameters are already bound for the SET and VALUES lists.
                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint1", obj));
                    return ExecuteCommand(create2, parameters, connection) > 0;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return false;
        }

        /// <summary>
        /// Updates only the given columns of obj's row. If the row is missing, the whole object is
        /// inserted using its own property values, and the dictionary plays no part in that insert.
        /// </summary>
        public void SaveSingleObject(object obj, Dictionary<string, object> values)
        {
            StringBuilder sb = new StringBuilder();
            List<IDbDataParameter> parameters;
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    // no improvements for sqlite, just save the whole object
                    if (!ExistsByPrimaryKey(obj))
                    {
                        // The whole object is saved without allowing updates. The row was just
                        // found missing, so it is inserted.
                        Save(obj);
                        return;
                    }

                    sb.Append($"UPDATE {_tableName} SET ");
                    parameters = new List<IDbDataParameter>();
                    var counter = ComputeSaveValues(values, sb, parameters);

                    // The column values use @constraint0 to @constraint{n-1}, so the key takes the
                    // next free index. Example: {Status: 2, Size: 10} gives " Status=@constraint0
                    // , Size=@constraint1  WHERE Id = @constraint2".
                    sb.AppendFormat(" WHERE {0} = @constraint{1}", _normalizedPrimaryKeyName, counter);
                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, $"constraint{counter}", obj));

                    ExecuteCommand(sb.ToString(), parameters);
                    return;
                case CmtDbType.SqlServer:
                    sb.AppendWindowsEndOfLine("SET TRANSACTION ISOLATION LEVEL READ COMMITTED;");
                    sb.AppendWindowsEndOfLine("BEGIN TRANSACTION;");
                    sb.Append($"UPDATE {_tableName} SET ");

                    parameters = new List<IDbDataParameter>();
                    var counter2 = ComputeSaveValues(values, sb, parameters);

                    // The full object is bound a second time with the "e" prefix. These parameters
                    // only feed the fallback INSERT, so they never clash with the @constraint
                    // names used by the UPDATE.
                    parameters.AddRange(GetParameterCollection(obj, "e"));

                    sb.AppendFormat(" WHERE {0} = @constraint{1};", _normalizedPrimaryKeyName, counter2);
                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, $"constraint{counter2}", obj));

                    // If the UPDATE matched no row, the same batch inserts the whole object from
                    // the @e parameters, inside the same transaction.
                    sb.AppendWindowsEndOfLine("IF @@ROWCOUNT = 0");
                    sb.AppendWindowsEndOfLine("BEGIN");

                    sb.Append($"   INSERT INTO {_tableName}");
                    sb.Append('(');
                    sb.Append(GetColumns());
                    sb.Append(')');
                    sb.Append($"VALUES");
                    sb.Append('(');
                    sb.Append(GetColumns("@e"));

                    sb.AppendWindowsEndOfLine(");");
                    sb.AppendWindowsEndOfLine("END");

                    sb.AppendWindowsEndOfLine("COMMIT TRANSACTION;");

                    ExecuteCommand(sb.ToString(), parameters);

                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int ComputeSaveValues(Dictionary<string, object> values, StringBuilder sb, List<IDbDataParameter> parameters, bool includeComma = false)
        {
            int counter = 0;
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (includeComma)
                    {
                        sb.Append(',');
                    }
                    else
                    {
                        if (counter > 0) sb.Append(',');
                    }
                    // Example: values {A: 1, B: x} give " A=@constraint0 , B=@constraint1 " and
                    // return 2. Null or empty values add nothing and return 0.
                    sb.AppendFormat(" {0}=@constraint{1} ", value.Key, counter);
                    parameters.Add(GetParameterWithValue(value.Key, $"constraint{counter}", value.Value));
                    counter++;
                }
            }

            return counter;
        }

        /// <summary>
        /// Adds the given amounts to counter columns of obj's row with "col = col + n". If the row
        /// is missing, the whole object is inserted as it is, and the increments are not applied to
        /// it.
        /// </summary>
        public void Increment(object obj, Dictionary<string, long> values)
        {
            StringBuilder sb = new StringBuilder();
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    // no improvements for sqlite, just save the whole object
                    if (!ExistsByPrimaryKey(obj))
                    {
                        Save(obj);
                        return;
                    }

                    sb.Append($"UPDATE {_tableName} SET ");
                    List<IDbDataParameter> parameters1 = new List<IDbDataParameter>();
                    // The increment amounts are written into the SQL as numbers, so the only bound
                    // parameter is the key.
                    ComputeIncrementValues(values, sb);

                    sb.Append($" WHERE {_normalizedPrimaryKeyName} = @constraint");
                    parameters1.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));

                    ExecuteCommand(sb.ToString(), parameters1);
                    return;
                case CmtDbType.SqlServer:
                    sb.AppendWindowsEndOfLine("SET TRANSACTION ISOLATION LEVEL READ COMMITTED;");
                    sb.AppendWindowsEndOfLine("BEGIN TRANSACTION;");
                    // ComputeIncrementValues begins every item with a space, so "SET" needs no
                    // trailing space here.
                    sb.Append($"UPDATE {_tableName} SET");

                    var parameters2 = new List<IDbDataParameter>();

                    ComputeIncrementValues(values, sb);
                    // The "e"-prefixed object parameters are bound only for the fallback INSERT
                    // that follows.
                    parameters2.AddRange(GetParameterCollection(obj, "e"));

                    sb.Append($" WHERE {_normalizedPrimaryKeyName} = @constraint;");
                    parameters2.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));
                    
                    sb.AppendWindowsEndOfLine();
                    // If no row took the increment, the object is inserted with its current
                    // property values inside the same transaction, not with the increment amounts.
                    sb.AppendWindowsEndOfLine("IF @@ROWCOUNT = 0");
                    sb.AppendWindowsEndOfLine("BEGIN");

                    sb.Append($"   INSERT INTO {_tableName}");
                    sb.Append('(');
                    sb.Append(GetColumns());
                    sb.Append(')');
                    sb.Append($"VALUES");
                    sb.Append('(');
                    sb.Append(GetColumns("@e"));

                    sb.AppendWindowsEndOfLine(");");
                    sb.AppendWindowsEndOfLine("END");

                    sb.AppendWindowsEndOfLine("COMMIT TRANSACTION;");

                    ExecuteCommand(sb.ToString(), parameters2);

                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Single-counter form that adds exactly 1 to the named column.
        /// </summary>
        public void Increment(object obj, string name)
        {
            this.Increment(obj, new Dictionary<string, long>
            {
                {name, 1}
            });
        }

        private void ComputeIncrementValues(Dictionary<string, long> values, StringBuilder sb)
        {
            int counter = 0;
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (counter > 0) sb.Append(',');
                    // Example: {Count: 1, Bytes: 500} gives " Count = Count + 1, Bytes = Bytes +
                    // 500". Column names and amounts are written straight into the SQL.
                    sb.AppendFormat(" {0} = {0} + {1}", value.Key, value.Value);
                    counter++;
                }
            }
        }

        private string GetUpdateColumns()
        {
            int i;
            StringBuilder updateSB = new StringBuilder();
            var separator = "";
            string[] columns = GetColumns().Split(new[] { ',' });
            string[] parameters = GetColumns("@").Split(new[] { ',' });
            for (i = 0; i < columns.Length; i++)
            {
                updateSB.Append(separator);
                updateSB.Append(columns[i] + "=" + parameters[i]);
                separator = ", ";
            }
            return updateSB.ToString();
        }    

        private bool ExistsByPrimaryKey(object obj)
        {
            // The parameter is named after the key column, for example "WHERE Id=@Id". The value
            // is read from obj through GetParameter.
            string query = string.Format("SELECT 1 from {0} WHERE {1}=@{1}", _tableName, _normalizedPrimaryKeyName);
            using (IDbConnection dbConnection = GetConnection())
            {
                using (IDbCommand dbcmd = _typeHelper.GetCommand(dbConnection, query, null))
                {
                    try
                    {
                        dbcmd.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, _normalizedPrimaryKeyName, obj));
                        // The command is executed inside ExecuteReader's retry. Parameters are
                        // cleared only after every attempt is over, so a retry reuses the same
                        // bound command.
                        return ExecuteReader(dbcmd);
                    }
                    finally
                    {
                        dbcmd.Parameters.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the command returns at least one row. The same command object is
        /// executed again on each retry attempt, and a missing SQLite table gets the usual
        /// EnsureTable handling.
        /// </summary>
        private bool ExecuteReader(IDbCommand dbcmd)
        {
            return RetryExecuter.Execute(
                () =>
                {
                    try
                    {
                        using (IDataReader reader = dbcmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                reader.Close();
                                return true;
                            }
                            reader.Close();
                            return false;
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        if (ex.ErrorCode == (int)SQLiteErrorCode.Error)
                        {
                            EnsureTable();
                            if (ex.Message.Contains(NO_SUCH_TABLE_ERROR))
                            {
                                // Allow retry
                                throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                            }
                        }
                        throw;
                    }
                }, "Database execute reader");
        }

        #region Query API

        /// <summary>
        /// Returns the first column of the first row as V, or default(V) when there is no row. It
        /// works only on SQL Server. The cast unboxes the value, so V must be the exact CLR type:
        /// an int column needs V int, and a bigint column needs long.
        /// </summary>
        public V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters)
        {
            if (_dbType != CmtDbType.SqlServer)
            {
                throw new InvalidOperationException("ExecuteCustomQuery supported only for SqlServer");
            }

            // Each attempt creates its own command and parameter objects from the dictionary, so a
            // retry does not bind parameters left over from a failed attempt.
            return RetryExecuter.Execute(() =>
            {
                    using (IDbCommand dbcmd = _typeHelper.GetCommand())
                    {
                        using (IDbConnection connection = dbcmd.Connection = GetConnection())
                        {
                            dbcmd.CommandText = query;
                            if (parameters != null)
                            {
                                foreach (var parameter in parameters)
                                {
                                    dbcmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                                }
                            }
                            using (IDataReader reader = dbcmd.ExecuteReader())
                            {
                                V obj = default(V);
                                if (reader.Read())
                                { 
                                    // A SQL NULL arrives as DBNull.Value, and casting it to V
                                    // throws InvalidCastException.
                                    obj = (V)reader[0];
                                }
                                reader.Close();
                                return obj;
                            }
                        }
                    }
            }, "Execute single custom query");   
        }

        /// <summary>
        /// Same single-value read without the database-type check or retry. Parameters are detached
        /// in the finally block.
        /// </summary>
        private V ExecuteSingleCustomQueryInternal<V>(string query, Dictionary<string, object> parameters)
        {
            using (IDbCommand dbcmd = _typeHelper.GetCommand())
            {
                try
                {
                    using (IDbConnection connection = dbcmd.Connection = GetConnection())
                    {
                        dbcmd.CommandText = query;
                        if (parameters != null)
                        {
                            foreach (var parameter in parameters)
                            {
                                dbcmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                            }
                        }
                        using (IDataReader reader = dbcmd.ExecuteReader())
                        {
                            V obj = default(V);
                            if (reader.Read())
                            {
                                obj = (V) reader[0];
                            }
                            reader.Close();
                            return obj;
                        }
                    }
                }
                finally
                {
                    dbcmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Returns the first row as a column-name-to-value dictionary, with the read retried as a
        /// whole. No rows give an empty dictionary, and SQL NULLs arrive as DBNull.Value.
        /// </summary>
        public Dictionary<string, object> ExecuteCustomQuery(string query, Dictionary<string, object> parameters = null)
        {
            return RetryExecuter.Execute(() =>
                {
                    return ExecuteCustomQueryInternal(query, parameters);
                },
                "Execute custom query");       
        }
        
        private Dictionary<string, object> ExecuteCustomQueryInternal(string query, Dictionary<string, object> parameters)
        {
            using (IDbCommand dbcmd = _typeHelper.GetCommand())
            {
                try
                {
                    using (IDbConnection connection1 = dbcmd.Connection = GetConnection())
                    {
                        dbcmd.CommandText = query;
                        if (parameters != null)
                        {
                            foreach (var parameter in parameters)
                            {
                                dbcmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                            }
                        }
                        using (IDataReader reader = dbcmd.ExecuteReader())
                        {
                            var returnObject = new Dictionary<string, object>();
                            if (reader.Read())
                            {
                                for (var x = 0; x < reader.FieldCount; x++)
                                {
                                    // Columns are keyed by name. If two result columns share a
                                    // name, the later one overwrites the earlier.
                                    returnObject[reader.GetName(x)] = reader.GetValue(x);
                                }
                            }
                            reader.Close();
                            return returnObject;
                        }
                    }
                }
                finally
                {
                    dbcmd.Parameters.Clear();
                }
            }
        }


        /// <summary>
        /// Collects the first column of every row, cast to T. The same unboxing rule as the
        /// single-value query applies, so the column type must match T exactly.
        /// </summary>
        private List<T> ExecuteMultipleCustomQuery<T>(string query, Dictionary<string, object> parameters)
        {
            List<T> returnObjects = new List<T>();

            using (IDbCommand dbcmd = _typeHelper.GetCommand())
            {
                try
                {
                    using (IDbConnection connection = dbcmd.Connection = GetConnection())
                    {
                        dbcmd.CommandText = query;
                        if (parameters != null)
                        {
                            foreach (var parameter in parameters)
                            {
                                dbcmd.Parameters.Add(_typeHelper.GetParameter(parameter.Key, parameter.Value));
                            }
                        }
                        using (IDataReader reader = dbcmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                returnObjects.Add((T)reader[0]);
                            }
                            reader.Close();
                        }
                    }
                }
                finally
                {
                    dbcmd.Parameters.Clear();
                }
            }
            return returnObjects;
        }

        /// <summary>
        /// Reports whether the database's tables hold at least one row in total. The row counts are
        /// summed into a single TotalRows value, and the method returns true when that sum is above
        /// zero.
        /// </summary>
        public bool DoExistingTablesHaveData()
        {
            string query = null;
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    // Every entry of type 'table' in sqlite_master is counted, including tables
                    // SQLite keeps there itself, such as sqlite_sequence.
                    var tableNames = RetryExecuter.Execute(() =>
                    {
                        return ExecuteMultipleCustomQuery<string>(@"SELECT name FROM sqlite_master WHERE type='table'", null);
                    }, "Get Table Names");
                    // With no tables at all, the method returns early, because an empty UNION
                    // would produce invalid SQL.
                    if (tableNames.Count == 0)
                    {
                        return false;
                    }
                    var tablesWithDataQuery = new StringBuilder("SELECT SUM(RowCnt) AS TotalRows FROM ( ");
                    for(var i = 0; i < tableNames.Count; i++)
                    {
                        // Example: tables A and B give "SELECT SUM(RowCnt) AS TotalRows FROM (
                        // SELECT COUNT(*) AS RowCnt FROM A  UNION ALL SELECT COUNT(*) AS RowCnt
                        // FROM B  )". Table names are not quoted.
                        tablesWithDataQuery.AppendFormat("SELECT COUNT(*) AS RowCnt FROM {0} ", tableNames[i]);
                        if (i<tableNames.Count - 1)
                            tablesWithDataQuery.Append(" UNION ALL ");
                    }
                    tablesWithDataQuery.Append(" )");
                    query = tablesWithDataQuery.ToString();
                    break;
                case CmtDbType.SqlServer:
                    // Sums the row counts SQL Server stores in sys.partitions for user tables,
                    // leaving out objects where is_ms_shipped is 1. Only index_id 0 (heap) or 1
                    // (clustered) is counted, so each table's rows are counted once rather than
                    // once per nonclustered index.
                    query = "SELECT SUM(x.RowCnt) AS TotalRows\r\n" +
                    "FROM\r\n" +
                    "(\r\n" +
                    "    SELECT sc.name +'.'+ ta.name TableName\r\n" +
                    "    , SUM(pa.rows) RowCnt\r\n" +
                    "    FROM sys.tables ta\r\n" +
                    "    INNER JOIN sys.partitions pa\r\n" +
                    "    ON pa.OBJECT_ID = ta.OBJECT_ID\r\n" +
                    "    INNER JOIN sys.schemas sc\r\n" +
                    "    ON ta.schema_id = sc.schema_id\r\n" +
                    "    WHERE ta.is_ms_shipped = 0 AND pa.index_id IN (1,0)\r\n" +
                    "    GROUP BY sc.name,ta.name \r\n" +
                    ") x";
                    break;
            } 
                       
            // Both queries yield one aggregate row, so the dictionary always has exactly the
            // TotalRows entry. SUM comes back as a 64-bit integer on both databases, which is why
            // the check below tests for long.
            var totalRows = RetryExecuter.Execute(() =>
                {
                    return ExecuteCustomQuery(query, null);
                }, "All Tables Row Count");

            // The single TotalRows value is read by position. A NULL sum means no rows.
            return totalRows.ElementAt(0).Value is long total && total > 0;
        }

        /// <summary>
        /// Builds the filter text and its bound parameters from DbConstraint items. A null input
        /// gives an empty string and an empty list. When hasWhereClause is false, the text starts
        /// with AND so it can follow a condition that is already there.
        /// </summary>
        private (string whereClause, List<IDbDataParameter> parameters) GetWhereClause(IEnumerable<DbConstraint> constraints, bool hasWhereClause = true)
        {
            StringBuilder sb = new StringBuilder();
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            if (constraints != null)
            {
                var prefix = hasWhereClause ? " WHERE " : " AND ";

                var paramCounter = 1;
                foreach (var constraint in constraints)
                {
                    sb.Append(prefix);
                    // Example: [FolderId "=" 7, Size ">" 100] give " WHERE FolderId=@value1 AND
                    // Size>@value2". Name and Operator are written in as text, and only the values
                    // are bound.
                    sb.AppendFormat("{0}{1}@value{2}", constraint.Name, constraint.Operator, paramCounter);
                    prefix = " AND ";
                    
                    // Numbering starts at 1 on each call. A caller that combines two clauses in
                    // one command would get the same parameter names twice.
                    parameters.Add(_typeHelper.GetParameter($"@value{paramCounter}", constraint.Value));
                    paramCounter++;
                }
            }

            return (sb.ToString(), parameters);
        }

        private (string whereClause, List<IDbDataParameter> parameters) GetWhereClause(Dictionary<string, object> constraints, bool hasWhereClause = true)
        {
            StringBuilder sb = new StringBuilder();
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            if (constraints != null)
            {
                var prefix = hasWhereClause ? " WHERE " : " AND ";

                int paramCounter = 1;
                foreach (string name in constraints.Keys)
                {
                    sb.Append(prefix);
                    sb.AppendFormat("{0}=@value{1}", name, paramCounter);
                    prefix = " AND ";

                    parameters.Add(_typeHelper.GetParameter($"@value{paramCounter}", constraints[name]));
                    paramCounter++;
                }
            }

            return (sb.ToString(), parameters);
        }

        #endregion // Query Api
    }
}
