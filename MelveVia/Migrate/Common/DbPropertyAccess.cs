/*
 * Maps a persisted property to its column in three steps. Its attributes become column settings,
 * and its CLR type becomes a SQLite DbType and an Npgsql type with flags for text, byte lists and
 * objects. BuildDbPropertyDefinition then writes the column definition for PostgreSQL, SQL Server
 * or SQLite. It takes the column type from GetColumnType, which reads CmtPropertyInfo flags that
 * carry the same names as ResolveDbTypes' outputs. BuildCreateQuery and GetColumnCreateSql give
 * that same definition under other names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using NpgsqlTypes;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// How a persisted property maps to a column: its settings from the attributes (PrimaryKey,
    /// AllowNull, LongText, CreateIndex, CreateMultiColumnIndex, Constraint, SerializeAs), its
    /// database types and its column definition.
    /// Strings and enums are stored as text (enums by name), byte arrays as binary, List&lt;byte&gt;
    /// through ConfigurationHelper's byte serialisation, and any other class or struct as an object:
    /// JSON text, in a jsonb column on PostgreSQL when SerializeAs says Json, or binary when it says Binary.
    /// </summary>
    public static class DbPropertyAccess
    {
        /// <summary>
        /// When an attribute is absent, allowNull falls back to true, serializeAs to Default, and
        /// every other flag to false.
        /// </summary>
        public static void GetPersistenceSettings(this PropertyInfo propInfo, out bool allowNull, out bool primaryKey,
            out bool ignoreDuplicates, out bool ignoreCase, out bool secondaryKey, out bool longString,
            out bool hasIndex, out bool hasMultiColumnIndex, out SerializeAsType serializeAs)
        {
            var primaryKeyAttribute = propInfo.GetCustomAttribute<PrimaryKeyAttribute>(true);
            primaryKey = primaryKeyAttribute?.PrimaryKey ?? false;
            ignoreDuplicates = primaryKeyAttribute?.IgnoreDuplicates ?? false;
            ignoreCase = primaryKeyAttribute?.CaseInsensitive ?? false;
            allowNull = propInfo.GetCustomAttribute<AllowNullAttribute>(true)?.AllowNull ?? true;
            secondaryKey = propInfo.GetCustomAttribute<ConstraintAttribute>(true)?.Constraint ?? false;
            longString = propInfo.GetCustomAttribute<LongTextAttribute>(true)?.LongText ?? false;
            hasIndex = propInfo.GetCustomAttribute<CreateIndexAttribute>(true)?.CreateIndex ?? false;
            // Any number of CreateMultiColumnIndex attributes sets the flag; their contents are
            // not read here.
            hasMultiColumnIndex = propInfo.GetCustomAttributes<CreateMultiColumnIndexAttribute>(true).Any();
            serializeAs = propInfo.GetCustomAttribute<SerializeAsAttribute>(true)?.SerializeAs ?? SerializeAsType.Default;
        }

        public static void ResolveDbTypes(this CmtDbType dbType, PropertyInfo propInfo, SerializeAsType serializeAs,
            out bool isDbString, out bool isByteList, out Type resolvedType, out DbType sqliteType,
            out NpgsqlDbType postgreType, out bool isObject)
        {
            // Nullable types are unwrapped first, so int? maps exactly as int does.
            Type type = propInfo.ResolveType();
            isDbString = false;
            isByteList = false;
            isObject = false;
            resolvedType = type;

            // Enums and char are stored as text too, so resolvedType becomes string for all three.
            if (type == typeof(string) || type.IsEnum || type == typeof(char))
            {
                isDbString = true;
                resolvedType = typeof(string);
                sqliteType = DbType.String;
                postgreType = NpgsqlDbType.Text;
            }
            else if (type == typeof(bool))
            {
                sqliteType = DbType.Boolean;
                postgreType = NpgsqlDbType.Boolean;
            }
            else if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(ushort))
            {
                sqliteType = DbType.Int32;
                postgreType = NpgsqlDbType.Integer;
            }
            else if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong))
            {
                sqliteType = DbType.Int64;
                postgreType = NpgsqlDbType.Bigint;
            }
            else if (type == typeof(double) || type == typeof(float))
            {
                sqliteType = DbType.Double;
                postgreType = NpgsqlDbType.Double;
            }
            else if (type == typeof(decimal))
            {
                sqliteType = DbType.Decimal;
                postgreType = NpgsqlDbType.Numeric;
            }
            else if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                // DateTime and DateTimeOffset share one column type: DATETIME in SQLite and
                // TimestampTz in PostgreSQL.
                sqliteType = DbType.DateTime;
                postgreType = NpgsqlDbType.TimestampTz;
            }
            else if (type == typeof(Guid))
            {
                sqliteType = DbType.Guid;
                postgreType = NpgsqlDbType.Uuid;
            }
            else if (type == typeof(byte[]))
            {
                sqliteType = DbType.Binary;
                postgreType = NpgsqlDbType.Bytea;
            }
            else if (type == typeof(List<byte>))
            {
                isByteList = true;
                sqliteType = DbType.Binary;
                postgreType = NpgsqlDbType.Bytea;
            }
            else
            {
                // Every type not matched above is an object, including other structs and arrays
                // other than byte[]. Binary gives Binary and Bytea. Json gives String in SQLite
                // and Jsonb in PostgreSQL, and Default gives String and Text.
                isObject = true;
                bool binary = serializeAs == SerializeAsType.Binary;
                sqliteType = binary ? DbType.Binary : DbType.String;
                postgreType = binary ? NpgsqlDbType.Bytea : serializeAs == SerializeAsType.Json ? NpgsqlDbType.Jsonb : NpgsqlDbType.Text;
            }
        }

        /// <summary>
        /// The property's type with Nullable&lt;T&gt; unwrapped.
        /// </summary>
        public static Type ResolveType(this PropertyInfo propInfo)
        {
            return Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType;
        }

        /// <summary>
        /// The column definition used by CREATE TABLE and ALTER TABLE ... ADD. On PostgreSQL the
        /// primary key is added by its own statement, and case-insensitive text uses the collation
        /// that DbSchemaSaverPostgre creates with the database.
        /// </summary>
        public static string BuildDbPropertyDefinition(CmtPropertyInfo propInfo, CmtDbType dbType, string tableName)
        {
            string name = propInfo.PropertyInfo.Name;
            // A primary key is always NOT NULL, even when its AllowNull attribute says otherwise.
            bool notNull = propInfo.IsPrimaryKey || !propInfo.AllowNull;

            if (dbType == CmtDbType.Postgre)
            {
                // The PostgreSQL name is quoted, which keeps its case; this branch adds no PRIMARY
                // KEY clause.
                string definition = $"\"{name}\" {GetColumnType(propInfo, dbType)}";
                if (propInfo.IgnoreCase && propInfo.IsDbString)
                {
                    definition += " COLLATE " + Database.DbQueries.PostgreSql.CASE_INSENSITIVE_COLLATION_NAME;
                }

                return notNull ? definition + " NOT NULL" : definition;
            }

            // SQL Server and SQLite share this branch, with the name unquoted.
            string column = $"{name} {GetColumnType(propInfo, dbType)}";
            if (notNull)
            {
                column += " NOT NULL";
            }

            // A primary key that ignores duplicates still gets NOT NULL, but the column has no
            // PRIMARY KEY constraint.
            if (propInfo.IsPrimaryKey && !propInfo.IgnoreDuplicates)
            {
                column += " PRIMARY KEY";
            }

            // The clauses follow a fixed order: NOT NULL, then PRIMARY KEY, then COLLATE. For
            // example, a case-insensitive string key Id on SQLite gives "Id VARCHAR(2083) NOT NULL
            // PRIMARY KEY COLLATE NOCASE".
            if (propInfo.IgnoreCase && propInfo.IsDbString)
            {
                column += " COLLATE NOCASE";
            }

            return column;
        }

        public static string BuildCreateQuery(this CmtPropertyInfo propInfo, CmtDbType dbType, string tableName)
        {
            return BuildDbPropertyDefinition(propInfo, dbType, tableName);
        }

        public static string GetColumnCreateSql(this CmtPropertyInfo propInfo, CmtDbType dbType, string tableName)
        {
            return BuildDbPropertyDefinition(propInfo, dbType, tableName);
        }

        /// <summary>
        /// The readable public properties of obj by name.
        /// </summary>
        public static Dictionary<string, object> AsDictionary(this object obj)
        {
            // Write-only properties and indexers are left out, since GetValue is called here
            // without index arguments.
            return obj.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(i => i.CanRead && i.GetIndexParameters().Length == 0)
                .ToDictionary(i => i.Name, i => i.GetValue(obj));
        }

        private static string GetColumnType(CmtPropertyInfo propInfo, CmtDbType dbType)
        {
            bool postgre = dbType == CmtDbType.Postgre;
            bool sqlServer = dbType == CmtDbType.SqlServer;
            if (propInfo.IsDbString)
            {
                if (propInfo.IsLongString)
                {
                    // Long strings have no length limit; other strings are capped at 2083
                    // characters.
                    return sqlServer ? "NVARCHAR(MAX)" : "TEXT";
                }

                return sqlServer ? "NVARCHAR(2083)" : "VARCHAR(2083)";
            }

            if (propInfo.IsObject)
            {
                if (propInfo.SerializeAsType == SerializeAsType.Binary)
                {
                    return postgre ? "BYTEA" : sqlServer ? "VARBINARY(MAX)" : "BLOB";
                }

                // Only PostgreSQL gets JSONB, and only for Json; elsewhere, Json and Default
                // objects are both stored as unbounded text.
                return postgre && propInfo.SerializeAsType == SerializeAsType.Json ? "JSONB" : sqlServer ? "NVARCHAR(MAX)" : "TEXT";
            }

            // The remaining types are chosen by SqliteType, so this switch decides the column for
            // numbers, booleans, dates and Guids on all three databases.
            switch (propInfo.SqliteType)
            {
                case DbType.Boolean:
                    return sqlServer ? "BIT" : "BOOLEAN";
                case DbType.Int32:
                    return "INTEGER";
                case DbType.Int64:
                    return "BIGINT";
                case DbType.Double:
                    return postgre ? "DOUBLE PRECISION" : "FLOAT";
                case DbType.Decimal:
                    return "NUMERIC";
                case DbType.DateTime:
                    return postgre ? "TIMESTAMPTZ" : sqlServer ? "DATETIME2" : "DATETIME";
                case DbType.Guid:
                    return postgre ? "UUID" : sqlServer ? "UNIQUEIDENTIFIER" : "GUID";
                // Binary, from byte[] and List<byte>, lands here and becomes each database's
                // binary type.
                default:
                    return postgre ? "BYTEA" : sqlServer ? "VARBINARY(MAX)" : "BLOB";
            }
        }
    }
}
