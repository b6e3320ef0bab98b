using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common.Database;
using System;
using System.Collections.Generic;
using System.Data;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Defines an interface providing methods for accessing database tables
    /// </summary>
    public interface IDbAccess
    {
        /// <summary>
        /// Determines if the existing database table have rows of data
        /// </summary>
        /// <returns>true if the existing database table have rows of data</returns>
        bool DoExistingTablesHaveData();

        /// <summary>
        /// gets a new connection object to the database
        /// </summary>
        /// <returns>a new connection object to the database</returns>
        IDbConnection GetConnection();

        /// <summary>
        /// Clears all the tables in the database
        /// </summary>
        void Clear();

        /// <summary>
        /// Deletes a row of data from the database
        /// </summary>
        /// <param name="value"></param>
        /// <returns>true if successful</returns>
        bool Delete(string value);

        /// <summary>
        /// Deletes rows that match the given constraints rather than a single id value.
        /// </summary>
        bool Delete(List<DbConstraint> constraints);

        /// <summary>
        /// The ids are processed in batches of batchSize, which defaults to 1000, so 2500 ids take
        /// three batches.
        /// </summary>
        void BulkDelete(IEnumerable<DbConstraint> constraints, IEnumerable<string> ids, int batchSize = 1000);

        /// <summary>
        /// The backing file here is separate from the table contents that Clear and Delete act on.
        /// </summary>
        void DeleteBackingFile();

        /// <summary>
        /// The three strings are bound to the GET_ENTRIES_QUERY templates in DbQueries, where
        /// messageSize is the second selected column, aliased "Size" on PostgreSQL.
        /// </summary>
        TableEntry[] GetEntries(string name, string messageSize, string value);

        TableEntry[] GetEntries(string name, string value, string name2, string value2);

        TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy);

        /// <summary>
        /// TO is not used in any parameter, so the caller must supply it explicitly.
        /// </summary>
        TableEntry[] GetEntriesOrdered<TO>(Dictionary<string, object> constraints, List<SortColumn> sortColumns);

        TableEntry[] GetAllEntries();

        TableEntry[] GetEntries(string name, string value);
        /// <summary>
        /// When distinct is true, duplicate rows are dropped from the result.
        /// </summary>
        TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct);

        /// <summary>
        /// Gets a list of objects
        /// </summary>
        List<T> GetObjects<T>(Dictionary<string, object>? constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        /// <summary>
        /// The list overload allows the same column name more than once, which a dictionary would
        /// reject.
        /// </summary>
        List<T> GetObjects<T>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        /// <summary>
        /// For every overload, a commandTimeout of -1 means the caller has not set a timeout.
        /// </summary>
        List<T> GetObjects<T>(List<DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        /// <summary>
        /// The query text is run as given and only the values in parameters are bound, so query
        /// must never be assembled from outside input.
        /// </summary>
        List<TO> GetObjectsByCustomQuery<TO>(string query, Dictionary<string, object> parameters)
            where TO : new();

        /// <summary>
        /// Reads only Id, subject and date, as in GET_PARTIAL_MAIL_ENTRY_QUERY, instead of loading
        /// the whole mail row.
        /// </summary>
        PartialMailEntry GetPartialMailEntry(string id);

        /// <summary>
        /// Loads an existing entry in the database table
        /// </summary>
        /// <param name="obj">An object to load</param>
        /// <param name="value">The value of the id</param>
        /// <returns>true if successful</returns>
        bool Load(object obj, string value);

        /// <summary>
        /// Gets a single object in the database table
        /// </summary>
        /// <param name="name">name of the field or the value to check</param>
        /// <param name="obj">obj type where to check</param>
        /// <returns></returns>
        Object LoadSingleValue(string name, Object obj);

        /// <summary>
        /// Drops or deletes all tables in the database and reinitializes them (creates new tables)
        /// </summary>
        void Recreate();

        /// <summary>
        /// Checks the stored schema against the expected one; ALTER_TABLE_QUERY and
        /// COLUMN_INFO_QUERY are the templates available for this.
        /// </summary>
        void CheckSchema();

        /// <summary>
        /// Checks if a field exists in the database
        /// </summary>
        /// <param name="obj">a type used so to take the table name</param>
        /// <returns></returns>
        bool Exists(Object obj);

        /// <summary>
        /// gets total number of objects in the database
        /// </summary>
        /// <returns>total count in database</returns>
        int Count(List<DbConstraint> constraints);

        /// <summary>
        /// Saves an object (an id field is required - primary key)
        /// </summary>
        /// <param name="obj">an object to save</param>
        /// <param name="connection">an existing database connection if any</param>
        /// <returns>true if successful</returns>
        bool Save(object obj, IDbConnection connection = null);

        /// <summary>
        /// When allowUpdate is false, an existing row is not overwritten.
        /// </summary>
        bool Save(object obj, bool allowUpdate, IDbConnection connection = null);

        /// <summary>
        /// Increments a numeric value of the object field by one
        /// </summary>
        /// <param name="obj">A saved object</param>
        /// <param name="name">name of the field</param>
        void Increment(object obj, String name);

        /// <summary>
        /// Each value is added to its named field, so a dictionary entry with 5 adds 5 rather than
        /// 1.
        /// </summary>
        void Increment(object obj, Dictionary<String, long> values);

        /// <summary>
        /// saves a single object with 1 or more values
        /// </summary>
        /// <param name="obj">object to save</param>
        /// <param name="values">array of values</param>
        void SaveSingleObject(object obj, Dictionary<string, object> values);

        /// <summary>
        /// saves a single object with 1 value
        /// </summary>
        /// <param name="obj">object to save</param>
        /// <param name="name">field name</param>
        /// <param name="value">value of field</param>
        void SaveSingleObject(object obj, String name, Object value);

        /// <summary>
        /// When field and value are null, the update applies without a row filter.
        /// </summary>
        void BulkUpdate(Dictionary<string, object> valuesToSet, string field = null, string value = null);

        /// <summary>
        /// The outer key is matched against field, and each inner dictionary holds the columns to
        /// set for that row.
        /// </summary>
        void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field);

        /// <summary>
        /// Every id gets the same values, with defaults taken from defaultValuesObject.
        /// </summary>
        void BulkInsert(List<string> ids, Dictionary<string, object> values, Object defaultValuesObject);

        void BulkInsert(List<Dictionary<string, object>> objects);

        V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters);

        Dictionary<string, object> ExecuteCustomQuery(string query, Dictionary<string, object> parameters = null);

        /// <summary>
        /// Callers use this to choose between the PostgreSql and Sqlite query sets.
        /// </summary>
        CmtDbType GetCmtDbType();

        /// <summary>
        /// The results are enumerated lazily, so the query runs only when the sequence is iterated.
        /// </summary>
        IEnumerable<T> GetObjectsDeferred<T>(Dictionary<string, object>? constraints = null, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        IEnumerable<T> GetObjectsDeferred<T>(List<KeyValuePair<string, object>> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
        IEnumerable<T> GetObjectsDeferred<T>(List<DbConstraint> constraints, Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where T : new();
    }
}
