/*
 * Maps a CLR type onto one SQLite or PostgreSQL table and supplies the connection, parameter,
 * command and table-creation plumbing that the rest of the partial class uses. The constructor
 * works in a fixed order: it rewrites the connection string, picks the shared type helper for the
 * database kind, reflects the persistable properties into _propertyInfoMap, resolves the table
 * name, and only then creates the table if it is missing. _propertyInfoMap is the state every
 * later step reads: its keys drive parameter and column lists, and its values carry column types
 * and index settings. Commands run through the static RetryExecuter, where SQLite errors are
 * sorted into non-retryable failures, table re-creation with an immediate retry, or wrapped errors
 * that carry the command text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using MelveVia.Migrate.Common.Exceptions;
using Dapper;

namespace MelveVia.Migrate.Common
{
    public partial class DbBase
    {
        public const int RETRY_COUNT = 20;
        public const int DB_MAX_SLEEP_TIME = 5000;
        /// <summary>
        /// Filenames at or above this length only trigger warnings in BuildConnectionString; the
        /// long-path prefix is added either way.
        /// </summary>
        public const int SQLITE_MAX_PATH_DATABASE = 252;
        /// <summary>
        /// Message of the exception thrown after EnsureTable runs because a command hit a missing
        /// table.
        /// </summary>
        protected const string ENSURE_TABLE_EXCEPTION_MESSAGE = "EnsureTable() called, Retry after table is created.";
        /// <summary>
        /// Matched as a substring of the SQLite error message to tell a missing table apart from
        /// other generic errors.
        /// </summary>
        protected const string NO_SUCH_TABLE_ERROR = "no such table:";

        protected static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("DbBase");
        /// <summary>
        /// Static, so every instance and every kind of database shares one retry policy for
        /// connections, commands and existence checks.
        /// </summary>
        protected static IRetryExecuter RetryExecuter = RetryHelper.GetDefault();

        protected CmtDbType _dbType = CmtDbType.Unknown;
        protected string _connectionString;
        protected readonly ConnectionStringHelper _connectionStringHelper;
        protected Type _type;
        protected string _tableName;
        protected string _normalizedPrimaryKeyName;
        protected string _primaryKeyName;
        protected IDbTypeHelper _typeHelper;
        /// <summary>
        /// Keys are property names compared without case, so lowercased column names still find
        /// their entry; adding two properties whose names differ only in case makes Dictionary.Add
        /// throw.
        /// </summary>
        protected Dictionary<string, CmtPropertyInfo> _propertyInfoMap = new Dictionary<string, CmtPropertyInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Generated once, on the first connection string whose encrypt value parses as a bool, and
        /// then reused by every instance in the process.
        /// </summary>
        private static string encryptionKey;
        private static readonly object encryptionLock = new object();
        private bool _ignoreCase;
        private bool shouldEncrypt;
        private bool disableStackTrace;
        private string readColumns;
        /// <summary>
        /// Static lock shared by all instances, guarding the lazy build of each instance's
        /// readColumns.
        /// </summary>
        private static readonly object _readColumnLock = new object();

        public DbBase(CmtDbType dbType, string connectionString, string databaseName, Type type, bool inheritedMembers,
            bool ignoreCase = false)
        {
            // Only the connection string is checked; type must also be non-null, because its Name
            // is read two lines later.
            ThrowIf.Argument.IsNull(connectionString, nameof(connectionString));

            this._type = type;

            this._dbType = dbType;
            // Provisional name; it is replaced once DetermineTableName has looked at the mapping
            // attribute.
            this._tableName = this._type.Name;
            this._ignoreCase = ignoreCase;

            // The helper parses the caller's string and keeps the values edited by
            // BuildConnectionString, which DeleteBackingFile later reads back.
            this._connectionStringHelper = ConnectionStringHelper.Get(connectionString);
            this._connectionString = this.BuildConnectionString(connectionString, databaseName);

            this._typeHelper = DbTypeHelperFactory.Get(_dbType);
            // With inheritedMembers false, DeclaredOnly limits the columns to properties declared
            // on the type itself.
            this.CollectProperties(this._type, inheritedMembers
                ? BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty
                : BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.GetProperty);

            this._tableName = this.DetermineTableName();
            // Runs last because creating the table needs both the final table name and the
            // collected columns.
            this.EnsureTable();
        }

        private string DetermineTableName()
        {
            // Lets two types share one table: for a type A carrying the attribute with MappedType
            // B and InterfaceType IFoo, where A and B both implement IFoo, the table is named "B".
            var mappedType = this._type.GetCustomAttribute<MappedTypeAttribute>();
            // If the attribute is absent or either type on it is null, the check fails and the
            // type's own name is used.
            if (mappedType is { MappedType: not null, InterfaceType: not null })
            {
                if (mappedType.InterfaceType.IsAssignableFrom(this._type) &&
                    mappedType.InterfaceType.IsAssignableFrom(mappedType.MappedType))
                {
                    return mappedType.MappedType.Name;
                }

                throw new DatabaseException($"Type: {this._type.Name} cannot be mapped to table for type: {mappedType.MappedType}. They must implement the same interface: {mappedType.InterfaceType}");
            }

            return this._type.Name;
        }

        public void DeleteBackingFile()
        {
            // Does nothing for other kinds of database, or when the connection string has no data
            // source.
            if (this._dbType == CmtDbType.Sqlite)
            {
                if (this._connectionStringHelper.TryGetValue("Data Source", out var fileName))
                {
                    fileName = GetSqliteDataSourceFileLocation(fileName);

                    var executer =
                        new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 10, 10000));

                    // Pooled connections are closed first, so the delete steps below do not hit
                    // files still held open by the pool.
                    executer.Execute(() => SQLiteConnection.ClearAllPools(), "SQLite Clear All Pools", false, false);

                    executer.Execute(() => { SafeFileUtils.RemoveFileSafe(fileName); },
                        "Delete SQLite file: " + fileName, false, false);

                    // The journal, WAL and shared-memory files that SQLite keeps beside the
                    // database are removed too, each in its own retried step.
                    executer.Execute(() => { SafeFileUtils.RemoveFileSafe(fileName + "-journal"); },
                        "Delete SQLite journal file: " + fileName + "-journal", false, false);

                    executer.Execute(() => { SafeFileUtils.RemoveFileSafe(fileName + "-wal"); },
                        "Delete SQLite WAL file: " + fileName + "-wal", false, false);

                    executer.Execute(() => { SafeFileUtils.RemoveFileSafe(fileName + "-shm"); },
                        "Delete SQLite SHM file: " + fileName + "-shm", false, false);
                }
            }
        }

        public static string? GetSqliteDataSourceFileLocation(string fileName)
        {
            // only remove long path if it's defined as one
            if (!string.IsNullOrEmpty(fileName))
            {
                // Strips the long-path prefix that BuildConnectionString adds, so the delete works
                // on the plain path. The literal is verbatim, so the prefix is four characters,
                // which is why Substring(4) is used.
                var file = fileName.StartsWith(@"\\?\") ? fileName?.Substring(4) : fileName;
                fileName = file;
            }

            // Null or empty input comes back unchanged.
            return fileName;
        }

        public CmtDbType GetCmtDbType()
        {
            return _dbType;
        }

        private string BuildConnectionString(string connectionString, string dbName)
        {
            if (!string.IsNullOrEmpty(dbName))
            {
                // The database name is stored in invariant lower case, so "MyDb" becomes "mydb".
                _connectionStringHelper.AddOrUpdate("database", dbName.ToLower(System.Globalization.CultureInfo.InvariantCulture));
            }

            // Any value that parses as a bool is taken here, and encryption is turned on only when
            // the flag's value is true.
            if (_connectionStringHelper.TryGetValue("encrypt", out var encString) &&
                bool.TryParse(encString, out var encryptFlag))
            {
                this.shouldEncrypt = encryptFlag;
                // The encrypt entry is consumed here and not passed on to the driver;
                // SetDefaults=false is added in its place.
                _connectionStringHelper.Remove("encrypt");
                _connectionStringHelper.AddOrUpdate("SetDefaults", "false");

                // The lock makes sure concurrent constructors create only one shared key.
                lock (encryptionLock)
                {
                    if (encryptionKey == null)
                    {
                        encryptionKey = KeyGenerator.GetUniqueKey(100);
                    }
                }
            }

            if (this._dbType == CmtDbType.Sqlite &&
                _connectionStringHelper.TryGetValue("data source", out var dataSource))
            {
                // For example a 252-character path logs both warnings, while a 251-character path
                // logs nothing.
                if (dataSource.Length >= SQLITE_MAX_PATH_DATABASE)
                {
                    _logger.Warn(
                        "Database filename is greater than {SqliteMaxPathDatabase} characters, attempting to use long path notation. If the database fails to open, check your Operating System is configured to use long paths or shorten the name of the user ID used to create the database filename",
                        SQLITE_MAX_PATH_DATABASE);
                    _logger.Warn("The database filename is: {FileName}", dataSource);
                }

                // Every SQLite data source on Windows gets the long-path prefix, and
                // GetSqliteDataSourceFileLocation removes it again; other systems have no such prefix.
                _connectionStringHelper.AddOrUpdate("data source", (OperatingSystem.IsWindows() ? @"\\?\" : "") + dataSource);
            }

            // Renders the helper's edited values, not the string passed in.
            return _connectionStringHelper.GetConnectionString();
        }

        public void CollectProperties(Type type, BindingFlags flags)
        {
            // The attribute lookup includes inherited attributes, so a NotPersistable attribute on
            // an overridden base property still excludes it.
            foreach (var prop in type.GetProperties(flags).Where(i => i.GetCustomAttributes(typeof(NotPersistableAttribute), true).Length == 0))
            {
                _propertyInfoMap.Add(prop.Name, CollectProperty(prop));
            }
        }

        private CmtPropertyInfo CollectProperty(PropertyInfo propInfo)
        {
            // Reads the column settings from the property's persistence attributes, and below
            // resolves the provider types for the current database kind.
            propInfo.GetPersistenceSettings(out var allowNull, out var primaryKey, out var ignoreDuplicates,
                out var ignoreCase, out var secondaryKey, out var longString, out var hasIndex,
                out var hasMultiColumnIndex, out var serializeAs);

            _dbType.ResolveDbTypes(propInfo, serializeAs, out var isDbString, out var isByteList, out var resolvedType,
                out var sqliteType, out var postgreType, out var isObject);

            if (primaryKey)
            {
                // PostgreSQL keeps the declared casing because the create statements quote its
                // identifiers; other kinds use invariant lower case.
                if (this._dbType == CmtDbType.Postgre)
                {
                    _normalizedPrimaryKeyName = propInfo.Name;
                }
                else
                {
                    _normalizedPrimaryKeyName = propInfo.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                }
                // If more than one property is marked as primary key, both key fields end up
                // holding the last one processed.
                _primaryKeyName = propInfo.Name;
            }

            return new CmtPropertyInfo()
            {
                PropertyInfo = propInfo,
                AllowNull = allowNull,
                IgnoreDuplicates = ignoreDuplicates,
                IgnoreCase = ignoreCase || _ignoreCase,
                IsPrimaryKey = primaryKey,
                IsSecondaryKey = secondaryKey,
                IsLongString = longString,
                HasIndex = hasIndex,
                HasMultiColumnIndex = hasMultiColumnIndex,
                IsByteList = isByteList,
                IsDbString = isDbString,
                IsObject = isObject,
                ResolvedType = resolvedType,
                SqliteType = sqliteType,
                PostgreType = postgreType,
                SerializeAsType = serializeAs
            };
        }

        private void ApplyPragmaChanges(IDbConnection conn)
        {
            // Runs only when the encrypt flag was true.
            if (this.shouldEncrypt)
            {
                ExecuteCommand("PRAGMA key='" + encryptionKey + "';", null, conn);
                ExecuteCommand("PRAGMA synchronous=Off;", null, conn);
                ExecuteCommand("PRAGMA journal_mode=Persist;", null, conn);
            }
        }

        public IDbConnection GetConnection()
        {
            return RetryExecuter.Execute(() => this.GetConnectionInternal(), "Database get connection");
        }

        private static bool IsNotADatabaseException(Exception exception)
        {
            // Walks the whole inner-exception chain and returns true if any level is a SQLite "not
            // a database" error.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is SQLiteException sqliteException && sqliteException.ErrorCode == (int)SQLiteErrorCode.NotADb)
                {
                    return true;
                }
            }

            return false;
        }

        private static object DeserializeProperty(CmtPropertyInfo propInfo, object obj)
        {
            // Null and DBNull both read back as null.
            if (obj == null || obj == DBNull.Value)
            {
                return null;
            }

            if (propInfo.SerializeAsType == SerializeAsType.Binary)
            {
                // Binary columns must hold a byte array, or the cast throws.
                return ConfigurationHelper.DeserializeFromBytes((byte[])obj);
            }

            // Other object columns hold JSON text, which is read back into the property's declared
            // type.
            return Newtonsoft.Json.JsonConvert.DeserializeObject(obj.ToString(), propInfo.PropertyInfo.PropertyType);
        }

        private static object SerializeProperty(CmtPropertyInfo propInfo, object obj)
        {
            // Must use the same SerializeAsType as DeserializeProperty so that values round-trip.
            if (propInfo.SerializeAsType == SerializeAsType.Binary)
            {
                return ConfigurationHelper.SerializeAsBytes(obj);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        protected List<IDbDataParameter> GetParameterCollection(object? obj, string? prefix = "")
        {
            var returnList = new List<IDbDataParameter>();
            foreach (var name in _propertyInfoMap.Keys)
            {
                var parameter = GetParameter(name, prefix + name, obj);
                if (parameter == null)
                {
                    // Properties with a null value that are not object columns give no parameter,
                    // so the list can be shorter than the column list.
                    _logger.Warn("Got NULL parameter for name: {0}", name);
                    continue;
                }

                returnList.Add(parameter);
            }

            return returnList;
        }

        /// <summary>
        /// Returns null for names not in the map; for string columns value must be non-null,
        /// because TruncateString calls ToString on it.
        /// </summary>
        protected IDbDataParameter GetParameterWithValue(string propertyName, string paramName, object value,
            bool removeNulls = true)
        {
            if (!_propertyInfoMap.ContainsKey(propertyName))
            {
                return null;
            }

            var propInfo = _propertyInfoMap[propertyName];

            // Outside PostgreSQL parameter names are lowercased, matching the lowercased column
            // names produced by GetColumns.
            if (this._dbType != CmtDbType.Postgre)
            {
                paramName = paramName.ToLowerInvariant();
            }

            var param = GetBasicParameter(paramName, propInfo);

            // The branches are checked in order: string, byte list, serialized object, and any
            // other value passed through with PostgreSQL timestamp handling.
            if (propInfo.IsDbString)
            {
                var stringValue = TruncateString(value, propInfo.IsLongString);
                if (removeNulls)
                {
                    // Strips U+0000 characters, for example "a\0b" becomes "ab"; PostgreSQL text
                    // values cannot hold them.
                    stringValue = stringValue.Replace(Convert.ToChar(0).ToString(System.Globalization.CultureInfo.InvariantCulture), string.Empty);
                }
                param.Value = stringValue;
            }
            else if (propInfo.IsByteList)
            {
                param.Value = ConfigurationHelper.SerializeAsBytes(value);
            }
            else if (propInfo.IsObject)
            {
                param.Value = SerializeProperty(propInfo, value);
            }
            else
            {
                param.Value = NormalizePostgreTimestampValue(value, propertyName);
            }

            return param;
        }

        /// <summary>
        /// Changes values only for PostgreSQL timestamptz columns; every other case returns the
        /// value untouched.
        /// </summary>
        protected object NormalizePostgreTimestampValue(object value, string propertyName)
        {
            if (this._dbType != CmtDbType.Postgre)
            {
                return value;
            }

            if (this._propertyInfoMap.TryGetValue(propertyName, out var propInfo) &&
                propInfo.PostgreType == NpgsqlTypes.NpgsqlDbType.TimestampTz)
            {
                if (value is DateTime dateTime)
                {
                    if (dateTime.Kind == DateTimeKind.Utc)
                    {
                        return value;
                    }

                    // Local and Unspecified kinds are both converted by ToUniversalTime, which
                    // treats Unspecified as local time.
                    return dateTime.ToUniversalTime();
                }

                if (value is DateTimeOffset dateTimeOffset)
                {
                    // For example 10:00 at +02:00 becomes a UTC DateTime of 08:00.
                    return dateTimeOffset.UtcDateTime;
                }
            }

            return value;
        }

        protected IDbDataParameter GetParameter(string propertyName, string paramName, object? obj)
        {
            var value = GetReflectedPropertyValue(propertyName, obj);

            if (value == null)
            {
                // The indexer throws KeyNotFoundException if the property is not mapped.
                var propertyInfo = _propertyInfoMap[propertyName];
                if (propertyInfo != null && propertyInfo.IsObject)
                {
                    // handle this special case
                    // it allows structs to be passed in a different way
                    var param = GetParameterWithValue(propertyName, paramName, null);
                    if (param != null)
                    {
                        return param;
                    }
                }

                // Callers such as GetParameterCollection skip this null, so the column is left out
                // of the statement.
                return null;
            }

            return GetParameterWithValue(propertyName, paramName, value);
        }

        private static string TruncateString(object value, bool isLongString)
        {
            var str = value.ToString();
            // The cut is at half the limit: 1024 characters for ordinary strings and 500,000,000
            // for long strings, so a 3000-character string keeps its first 1024.
            var maxLength = isLongString ? 1000000000 : 2048;

            if (str.Length > maxLength / 2)
                return str.Substring(0, maxLength / 2);
            return str;
        }

        protected IDbDataParameter GetBasicParameter(string paramName, CmtPropertyInfo pi)
        {
            // The helper creates an untyped input parameter, and the switch sets the provider type
            // resolved in CollectProperty.
            var param = _typeHelper.GetParameter(paramName, ParameterDirection.Input);
            
            switch (this._dbType)
            {
                case CmtDbType.Sqlite:
                    param.DbType = pi.SqliteType;
                    break;
                case CmtDbType.Postgre:
                    ((Npgsql.NpgsqlParameter)param).NpgsqlDbType = pi.PostgreType;
                    break;
                default:
                    // Only SQLite and PostgreSQL are handled; any other kind throws here.
                    throw new ArgumentOutOfRangeException();
            }

            return param;
        }

        protected int ExecuteCommand(IDbConnection? sqlConnection, IDbTransaction transaction, string command,
            List<IDbDataParameter> pc = null)
        {
            // Runs on the caller's connection and transaction and, unlike the other overload, does
            // no SQLite error mapping or table creation.
            return RetryExecuter.Execute(() =>
                {
                    using (var cmd = _typeHelper.GetCommand(sqlConnection!, command, transaction))
                    {
                        try
                        {
                            if (pc != null)
                            {
                                foreach (var p in pc)
                                {
                                    if (p != null)
                                    {
                                        cmd.Parameters.Add(p);
                                    }
                                }

                            }

                            return cmd.ExecuteNonQuery();
                        }
                        finally
                        {
                            // Detaches the parameters from the command so the same objects can be
                            // added to a new command on the next retry.
                            cmd.Parameters.Clear();
                        }
                    }
                }, "Database command execution",
                retryResult: null);
        }

        public void Clear()
        {
            // Nothing is run when the table does not exist.
            if (Exists())
            {
                if (this._dbType == CmtDbType.Sqlite)
                {
                    // SQLite has no TRUNCATE statement, so every row is deleted instead.
                    ExecuteCommand(string.Format("DELETE FROM {0}", this._tableName), new List<IDbDataParameter>(), null);
                }
                else if (this._dbType == CmtDbType.Postgre)
                {
                    // The name is quoted so PostgreSQL keeps its casing, matching the quoted
                    // CREATE TABLE.
                    ExecuteCommand(string.Format("TRUNCATE TABLE \"{0}\";", this._tableName), new List<IDbDataParameter>(), null);
                }
                
            }
        }

        protected int ExecuteCommand(string command, List<IDbDataParameter>? pc, IDbConnection? connection = null)
        {
            return RetryExecuter.Execute(() =>
                {
                    try
                    {
                        // A caller's connection is used and left open; otherwise a connection is
                        // opened for this attempt and disposed after it.
                        if (connection != null)
                        {
                            return this.ExecuteCommandInternal(command, pc, connection);
                        }

                        using (var conn = this.GetConnectionInternal())
                        {
                            return this.ExecuteCommandInternal(command, pc, conn);
                        }
                    }
                    catch (SQLiteException x)
                    {
                        if (x.ErrorCode == (int)SQLiteErrorCode.NotADb)
                        {
                            // A file that is not a database cannot be fixed by retrying, so the
                            // error is wrapped as non-retryable.
                            throw new NonRetryableException(new StackTraceException(
                                x.Message + " Command: " + command, x,
                                x.StackTrace + new StackTrace()));
                        }
                        // Probably a missing table
                        if (x.ErrorCode == (int)SQLiteErrorCode.Error)
                        {
                            // A generic SQLite error leads to a table check first; only a
                            // missing-table message turns into an immediate retry, and other
                            // generic errors fall through.
                            this.EnsureTable();
                            if (x.Message.Contains(NO_SUCH_TABLE_ERROR))
                            {
                                throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, x);
                            }
                        }

                        // Wraps the error with the command text and both stack traces; the catch
                        // below does not catch this throw, because catch clauses of one try do not
                        // catch each other.
                        throw new StackTraceException(x.Message + " Command: " + command, x,
                            x.StackTrace + new StackTrace());
                    }
                    catch (Exception e)
                    {
                        throw new StackTraceException(e.Message + " Command: " + command, e,
                            e.StackTrace + new StackTrace());
                    }
                }, "Database command execution",
                retryResult: null);
        }

        private int ExecuteCommandInternal(string command, List<IDbDataParameter> pc, IDbConnection sqlConnection)
        {
            int retVal;
            using (var cmd = _typeHelper.GetCommand(sqlConnection!, command.ToString(System.Globalization.CultureInfo.InvariantCulture), null))
            {
                try
                {
                    if (pc != null)
                    {
                        foreach (var p in pc)
                        {
                            if (p != null)
                            {
                                cmd.Parameters.Add(p);
                            }
                        }
                    }

                     retVal = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _logger.Trace(e);
                    // Rethrows with throw; so the original stack trace is kept for the wrapping
                    // caller.
                    throw;
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Joins lowercased names with the prefix: ["Id", "Name"] with prefix "t." gives
        /// "t.id,t.name"; names must not be null.
        /// </summary>
        protected string GetColumns(List<string>? names, string? prefix = "")
        {
            return string.Join(",",
                names.Select(i => prefix + i.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Same format as above, over every mapped property in map order.
        /// </summary>
        protected string GetColumns(string? prefix = "")
        {
            return string.Join(",",
                    _propertyInfoMap.Keys.Select(i => prefix + i.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
        }

        protected void EnsureTable()
        {
            // A named mutex per table, in the Global namespace so it is machine-wide on Windows,
            // keeps processes from creating the same table at once.
            MutexLocker.LockAndExecute(
                () =>
                {
                    var builder = new StringBuilder();

                    if (this._dbType == CmtDbType.Sqlite)
                    {
                        // For SQLite the check runs here and the builder stays empty when the
                        // table exists, so no command is sent.
                        if (!Exists())
                        {
                            builder.Append(this.GetCreateTableCommand());
                        }
                    }
                    else if (this._dbType == CmtDbType.Postgre)
                    {
                        // For PostgreSQL the existence check is left to the server inside a DO
                        // block, so the create runs only if the table is absent.
                        builder.AppendLine($"DO $$ BEGIN IF NOT EXISTS (SELECT * FROM information_schema.tables WHERE table_name = '{this._tableName}') THEN");
                        builder.AppendLine(this.GetCreateTableCommand());
                        builder.AppendLine("END IF; END $$;");
                    }

                    if (builder.Length > 0)
                    {
                        this.ExecuteCommand(builder.ToString(), new List<IDbDataParameter>());
                    }

                },
                "Global\\DatabaseTableCreation_" + this._tableName, -1);
        }

        private string GetCreateTableCommand()
        {
            var builder = new StringBuilder();
            if (this._dbType == CmtDbType.Postgre)
            {
                builder.AppendLine($"CREATE TABLE \"{this._tableName}\" {this.BuildCreateColumnsQuery()};");

                // The primary key is added with a separate ALTER TABLE, using the first column
                // marked as key.
                var primaryKey = _propertyInfoMap.Values.Where(i => i.IsPrimaryKey).FirstOrDefault();
                if (primaryKey != null)
                {
                    builder.AppendLine($"ALTER TABLE \"{this._tableName}\" ADD PRIMARY KEY (\"{primaryKey.PropertyInfo.Name}\");");
                }

                foreach (
                    var prop in
                    _propertyInfoMap.Values.Where(i =>
                        i.HasIndex))
                {
                    // Single-column indexes are named I_<property>_<table>, for example
                    // "I_Name_User" for property Name on table User.
                    builder.Append(string.Format("CREATE INDEX \"I_{0}_{1}\" ON \"{1}\"(\"{0}\");", prop.PropertyInfo.Name, this._tableName));
                }

                var multiColumnIndexes = new Dictionary<string, SortedList<int, string>>();
                foreach (
                    var prop in
                    _propertyInfoMap.Values.Where(i =>
                                i.HasMultiColumnIndex))
                {
                    this.CheckPropertyForMultiColumnIndex(prop, multiColumnIndexes);
                }

                foreach (var pair in multiColumnIndexes)
                {
                    if (pair.Value != null && pair.Value.Values.Count > 0)
                    {
                        // Multi-column index columns are quoted and listed in ascending Order.
                        builder.Append(string.Format("CREATE INDEX \"I_{0}_{1}\" ON \"{1}\" ({2});", pair.Key,
                            this._tableName, string.Join(",", pair.Value.Values.Select(i => "\"" + i + "\""))));
                    }
                }
            }
            else
            {
                // SQLite identifiers are not quoted, and the index statements come from the two
                // builders below.
                builder.AppendLine($"CREATE TABLE {this._tableName} {this.BuildCreateColumnsQuery()};");
                builder.AppendLine(this.BuildIndexColumnQuery());
                builder.AppendLine(this.BuildMultiColumnIndexQuery());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds once and caches the declared property names in map order, for example
        /// "Id,Name,Created"; unlike GetColumns these keep their casing.
        /// </summary>
        protected string GetOrBuildReadColumnsQuery()
        {
            lock (_readColumnLock)
            {
                if (this.readColumns == null)
                {
                    var builder = new StringBuilder();
                    var tmpStr = "";
                    foreach (var propertyInfo in this._propertyInfoMap.Values)
                    {
                        builder.Append(tmpStr);
                        builder.Append(propertyInfo.PropertyInfo.Name);
                        tmpStr = ",";
                    }

                    this.readColumns = builder.ToString();
                }

                return this.readColumns;
            }
        }

        protected string BuildCreateColumnsQuery()
        {
            // Each column's definition comes from CmtPropertyInfo.BuildCreateQuery, all joined
            // inside one pair of parentheses.
            return "(" + string.Join(",", this._propertyInfoMap.Values.Select(i => i.BuildCreateQuery(this._dbType, this._tableName))) + ")";
        }

        private string BuildIndexColumnQuery()
        {
            var builder = new StringBuilder();
            foreach (var prop in _propertyInfoMap.Values.Where(i => i.HasIndex))
            {
                // For example property Name on table User gives "CREATE INDEX Name_User_Index ON
                // User (Name);".
                builder.Append(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({0});", prop.PropertyInfo.Name,
                    this._tableName));
            }

            return builder.ToString();
        }

        private string BuildMultiColumnIndexQuery()
        {
            var builder = new StringBuilder();
            var multiColumnIndexes = new Dictionary<string, SortedList<int, string>>();
            foreach (var prop in _propertyInfoMap.Values.Where(i => i.HasMultiColumnIndex))
            {
                this.CheckPropertyForMultiColumnIndex(prop, multiColumnIndexes);
            }

            foreach (var pair in multiColumnIndexes)
            {
                if (pair.Value != null && pair.Value.Values.Count > 0)
                {
                    // Columns are listed by Order: A with Order 1 and B with Order 0 in index "IX"
                    // on table T give "CREATE INDEX IX_T_Index ON T (B,A);".
                    builder.Append(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({2});", pair.Key,
                        this._tableName, string.Join(",", pair.Value.Values)));
                }
            }

            return builder.ToString();
        }

        protected void CheckPropertyForMultiColumnIndex(
            CmtPropertyInfo prop,
            Dictionary<string, SortedList<int, string>> multiColumnIndexes,
            HashSet<string> indexNames = null)
        {
            var values =
                prop.PropertyInfo.GetCustomAttributes(typeof(CreateMultiColumnIndexAttribute), true);
            // A property can carry several attributes and so belong to several indexes; attributes
            // with a blank name are ignored.
            foreach (var value in values)
            {
                // ReSharper disable once PossibleNullReferenceException
                var multiColumnIndex = value as CreateMultiColumnIndexAttribute;
                if (multiColumnIndex != null && !string.IsNullOrWhiteSpace(multiColumnIndex.Name))
                {
                    if (multiColumnIndexes.ContainsKey(multiColumnIndex.Name))
                    {
                        // SortedList.Add throws if two properties give the same Order within one
                        // index name.
                        multiColumnIndexes[multiColumnIndex.Name]
                            .Add(multiColumnIndex.Order, prop.PropertyInfo.Name);
                    }
                    else
                    {
                        var sortedListOfColumns = new SortedList<int, string>
                            {{multiColumnIndex.Order, prop.PropertyInfo.Name}};
                        multiColumnIndexes.Add(multiColumnIndex.Name, sortedListOfColumns);
                    }

                    // The optional set collects every index name seen, for callers that need them.
                    indexNames?.Add(multiColumnIndex.Name);
                }
            }
        }

        protected bool Exists()
        {
            return RetryExecuter.Execute(() =>
            {
                using (var conn = this.GetConnectionInternal())
                {
                    switch (this._dbType)
                    {
                        case CmtDbType.Sqlite:
                            if (!(conn is SQLiteConnection sqConnection))
                            {
                                throw new DatabaseException("DbType is Sqlite, but connection is not SQLiteConnection");
                            }

                            // The SQLite schema rows are filtered on the lowercased table name.
                            var restrictions = "Table_Name = " + "'" + this._tableName.ToLowerInvariant() + "'";
                            var rows = sqConnection.GetSchema("Tables").Select(restrictions);

                            return rows.Length > 0;
                        case CmtDbType.Postgre:
                            // PostgreSQL searches only the public schema and compares the
                            // exact-case table name.
                            var sqlTablePresent = string.Format("SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = '{0}';", this._tableName);
                            var data = conn.ExecuteScalar(sqlTablePresent);
                            // ExecuteScalar returns null when the query yields no row, which means
                            // the table is absent.
                            return data != null;
                        default:
                            throw new DatabaseException("DbType is Sqlite, but connection is not SQLiteConnection");
                    }
                }
            }, "Database table checker");
        }

        protected string GetFullPropertyName(string name)
        {
            // Unknown names pass through unchanged; mapped names get their declared casing, so
            // "name" becomes "Name".
            if (!_propertyInfoMap.ContainsKey(name))
            {
                return name;
            }

            return _propertyInfoMap[name].PropertyInfo.Name;
        }

        protected object GetReflectedPropertyValue(string name, object? obj)
        {
            return _type.InvokeMember(GetFullPropertyName(name),
                                        BindingFlags.Public |
                                        BindingFlags.GetProperty |
                                        BindingFlags.Instance,
                                        null, obj, null);
        }

        protected void SetReflectedPropertyValue(string name, object value, object? setObj)
        {
            // On PostgreSQL a DateTime read back for a DateTimeOffset property is converted before
            // it is set.
            if (this._dbType == CmtDbType.Postgre &&
                this._propertyInfoMap.TryGetValue(name, out var propInfo) &&
                value is DateTime &&
                propInfo.PropertyInfo.ResolveType() == typeof(DateTimeOffset))
            {
                if (value != null)
                {
                    // The offset follows the DateTime's Kind: a UTC value gets a zero offset, any
                    // other the local offset.
                    value = new DateTimeOffset((DateTime)value);
                }
                else
                {
                    value = default(DateTimeOffset);
                }
            }

            _type.InvokeMember(GetFullPropertyName(name),
                BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.Instance,
                null, setObj, new[] { value });
        }
    }
}
