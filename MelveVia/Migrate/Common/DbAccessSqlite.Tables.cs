/*
 * Gives DbAccessSqlite lookups and a batched delete over its one table, `_tableName`, plus private
 * helpers for table names, counts and column definitions. GetEntries fills a shared query template
 * with column names and binds the two values as parameters. BulkDelete builds its WHERE text and
 * parameters from the constraints once. It then reuses them for each chunk of ids, all on one
 * connection and in one transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Common.Extensions;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// The members of DbAccessSqlite that its other piece calls and IDbAccess asks for: table names,
    /// row counts, column definitions, the two-column lookup and the batched delete.
    /// </summary>
    public partial class DbAccessSqlite
    {
        public TableEntry[] GetEntries(string name, string value, string name2, string value2)
        {
            // Column names are placed into the query text exactly as given, while the two values
            // go in only through the @value1 and @value2 parameters.
            string query = string.Format(DbQueries.GET_ENTRIES_BY_PARAMETERS_QUERY, _normalizedPrimaryKeyName, _tableName, name, name2);
            List<IDbDataParameter> parameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value1", value),
                _typeHelper.GetParameter("@value2", value2)
            };

            using IDbConnection conn = GetConnection();
            // ToArray reads every row before the using declaration disposes the connection on
            // return.
            return ReadDataAsTableEntryList(query, parameters, conn).ToArray();
        }

        /// <summary>
        /// Deletes the rows whose key is one of ids and that match the constraints, batchSize ids a
        /// statement, in one transaction.
        /// </summary>
        public void BulkDelete(IEnumerable<DbConstraint> constraints, IEnumerable<string> ids, int batchSize = 1000)
        {
            // Empty constraints or empty ids are refused before any connection is opened.
            ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
            ThrowIf.Argument.IsEmpty(ids, nameof(ids));
            (string whereStatement, List<IDbDataParameter> constraintParameters) = GetWhere(constraints, false);

            using IDbConnection conn = GetConnection();
            using IDbTransaction transaction = conn.BeginTransaction();
            foreach (string[] chunk in ids.ChunkItems(batchSize))
            {
                // Each chunk starts a fresh list from the constraint parameters, and the id names
                // @id0, @id1 and so on restart per chunk to match the placeholders in idList. For
                // example, ids a, b, c with batchSize 2 run IN (@id0,@id1) and then IN (@id0).
                List<IDbDataParameter> parameters = new List<IDbDataParameter>(constraintParameters);
                parameters.AddRange(chunk.Select((id, i) => _typeHelper.GetParameter("@id" + i, id)));
                string idList = string.Join(",", chunk.Select((id, i) => "@id" + i));
                ExecuteCommand(conn, transaction, $"DELETE FROM {_tableName} WHERE {_normalizedPrimaryKeyName} IN ({idList}){whereStatement}", parameters);
            }
            // If any chunk's delete throws, Commit is never reached, and disposing the uncommitted
            // transaction rolls back every chunk deleted so far.
            transaction.Commit();
        }

        private List<string> GetTableNames()
        {
            return ExecuteListCustomQueryInternal<string>(DbQueries.Sqlite.TABLE_NAMES, null);
        }

        private long GetTotalRowCount(string query)
        {
            object value = ExecuteCustomQueryInternal(query, null).Values.FirstOrDefault();
            // An empty result or a database NULL counts as 0; any other value is converted to
            // long.
            return value == null || value == System.DBNull.Value ? 0 : System.Convert.ToInt64(value);
        }

        private static string GetColumnTypes(CmtPropertyInfo propertyInfo, CmtDbType dbType, string tableName)
        {
            return DbPropertyAccess.BuildDbPropertyDefinition(propertyInfo, dbType, tableName);
        }
    }
}
