/*
 * Holds SQL text as composite format strings. The {n} slots take table and column names through
 * string.Format, and the @name slots are command parameters bound when the command runs. The
 * top-level constants leave identifiers unquoted. PostgreSql holds the quoted, PostgreSQL-specific
 * forms, and Sqlite holds statements that use SQLite-only syntax.
 */
namespace MelveVia.Migrate.Common.Database
{
    public static class DbQueries
    {
        public const string GET_ENTRIES_QUERY = "SELECT {0},{1} FROM {2} WHERE {3}=@value";
        public const string GET_ALL_ENTRIES_QUERY = "SELECT {0} FROM {1}";
        public const string GET_ENTRIES_BY_PARAMETER_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value1 ORDER BY {2}";
        public const string GET_ENTRIES_BY_PARAMETERS_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value1 AND {3}=@value2 ORDER BY {2}";
        public const string GET_ENTRIES_BY_PARAMETERS_OR_QUERY = "SELECT {0} FROM {1}  WHERE ({2}=@value1) AND ({3}=@value2 OR {4}=@value3) ORDER BY {2}";
        public const string GET_ENTRIES_BY_PARAMETERS_NOT_QUERY = "SELECT {0} FROM {1} WHERE ({2}=@value1) AND ({3}<>@value2 AND {4}<>@value3) ORDER BY {2}";
        public const string GET_PARTIAL_MAIL_ENTRY_QUERY = "SELECT Id, InternalSubject, InternalDate FROM InternalMailMessage WHERE Id=@value";
        public const string DELETE_QUERY = "DELETE FROM {0} WHERE {1}=@value";
        public const string LOAD_ROW_QUERY = "SELECT * FROM {0} WHERE {1}=@value";
        public const string LOAD_SPECIFIED_VALUES_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value";
        public const string LOAD_SINGLE_VALUE_QUERY = "SELECT {0} FROM {1} WHERE {2}=@constraint";
        public const string DROP_TABLE_QUERY = "DROP TABLE {0}";
        public const string ALTER_TABLE_QUERY = "ALTER TABLE {0} ADD {1}";
        public const string HAS_RECORD_QUERY = "SELECT 1 from {0} WHERE {1}=@{1}";
        /// <summary>
        /// Only the statement head is given; callers append the assignments and any WHERE clause.
        /// </summary>
        public const string UPDATE_PARTIAL_QUERY = "UPDATE {0} SET ";
        /// <summary>
        /// The index name joins the column and then the table: "Date" and "Mail" give "CREATE INDEX
        /// Date_Mail_Index ON Mail (Date);". Sqlite.DROP_INDEX rebuilds the same name, so arguments
        /// must be passed in the same order.
        /// </summary>
        public const string CREATE_SINGLE_COLUMN_INDEX = "CREATE INDEX {0}_{1}_Index ON {1} ({0});";

        /// <summary>
        /// Slot {2} takes a ready-made column list, while {0} only labels the index name.
        /// </summary>
        public const string CREATE_MULTI_COLUMN_INDEX = "CREATE INDEX {0}_{1}_Index ON {1} ({2});";

        /// <summary>
        /// Identifiers are double-quoted so mixed-case names match as written, since PostgreSQL
        /// folds unquoted names to lower case.
        /// </summary>
        public static class PostgreSql
        {
            public const string TRUNCATE_TABLE_QUERY = "TRUNCATE TABLE \"{0}\";";
            public const string TABLE_INFO_QUERY = "SELECT 1 FROM information_schema.tables WHERE table_schema = 'public' AND table_name = '{0}';";
            public const string DROP_TABLE_QUERY = "DROP TABLE IF EXISTS \"{0}\";";
            public const string CREATE_SINGLE_COLUMN_INDEX = "CREATE INDEX \"I_{0}_{1}\" ON \"{1}\"(\"{0}\");";
            public const string CREATE_MULTI_COLUMN_INDEX = "CREATE INDEX \"I_{0}_{1}\" ON \"{1}\" ({2});";
            /// <summary>
            /// This name must match the one written literally inside
            /// CREATE_COLLATION_IF_NOT_EXISTS.
            /// </summary>
            public const string CASE_INSENSITIVE_COLLATION_NAME = "ci_collation";
            public const string HAS_RECORD_QUERY = "SELECT 1 FROM \"{0}\" WHERE \"{1}\"=@{1};";
            public const string DELETE_QUERY = "DELETE FROM \"{0}\" WHERE \"{1}\"=@value";
            /// <summary>
            /// It aliases the columns to Subject and Date, unlike the top-level version, which
            /// returns the Internal* names.
            /// </summary>
            public const string GET_PARTIAL_MAIL_ENTRY_QUERY = "SELECT \"Id\", \"InternalSubject\" AS \"Subject\", \"InternalDate\" AS \"Date\" FROM \"InternalMailMessage\" WHERE \"Id\"=@value;";
            public const string GET_ALL_ENTRIES_QUERY = "SELECT \"{0}\" FROM \"{1}\";";
            public const string GET_ENTRIES_BY_PARAMETER_QUERY = "SELECT \"{0}\" FROM \"{1}\" WHERE \"{2}\"=@value ORDER BY \"{2}\"";
            public const string GET_ENTRIES_BY_PARAMETERS_QUERY = "SELECT \"{0}\" FROM \"{1}\" WHERE \"{2}\"=@value1 AND \"{3}\"=@value2 ORDER BY \"{2}\";";
            public const string GET_ENTRIES_QUERY = "SELECT \"{0}\",\"{1}\" AS \"Size\" FROM \"{2}\" WHERE \"{3}\"=@value;";
            public const string LOAD_SINGLE_VALUE_QUERY = "SELECT \"{0}\" FROM \"{1}\" WHERE \"{2}\"=@constraint";
            public const string BOX_UPDATE_LOCKER = "UPDATE \"BoxOAuthCache\" SET \"Locker\"=@Locker WHERE \"Locker\" = @PreviousLocker RETURNING \"Id\" IS NOT NULL;";
            public const string COLUMN_INFO_QUERY = "SELECT column_name FROM information_schema.columns WHERE table_schema = 'public' AND table_name = '{0}';";
            public const string ALTER_TABLE_QUERY = "ALTER TABLE \"{0}\" ADD {1};";
            /// <summary>
            /// The DO block creates the collation only when pg_collation lacks it, so repeated runs
            /// do not fail. An ICU primary strength ignores case and accent differences.
            /// </summary>
            public const string CREATE_COLLATION_IF_NOT_EXISTS = "\r\nDO $$\r\nBEGIN\r\n    IF NOT EXISTS (\r\n        SELECT 1 \r\n        FROM pg_collation \r\n        WHERE collname = 'ci_collation'\r\n    ) THEN\r\n        CREATE COLLATION ci_collation (provider = icu, locale = 'en-US-u-ks-primary', deterministic = false);\r\n    END IF;\r\nEND $$;";

            /// <summary>
            /// This sums COUNT(*) over every ordinary table (relkind 'r') in the public schema
            /// through dynamic SQL. The total goes into a temp table that the final SELECT reads,
            /// so the statements must run on one session.
            /// </summary>
            public const string TABLES_ROW_COUNT = "CREATE TEMP TABLE temp_total_row_count (total_rows BIGINT);\r\nDO $$\r\nDECLARE\r\n    tablename TEXT;\r\n    schemaname TEXT;\r\n    query TEXT;\r\n    row_count BIGINT;\r\n    total_count BIGINT := 0;\r\nBEGIN\r\n    FOR tablename, schemaname IN\r\n        SELECT relname, nspname\r\n        FROM pg_class\r\n        JOIN pg_namespace ON pg_class.relnamespace = pg_namespace.oid\r\n        WHERE relkind = 'r' AND nspname = 'public'\r\n    LOOP\r\n        query := format('SELECT COUNT(*) FROM %I.%I', schemaname, tablename);\r\n        EXECUTE query INTO row_count;\r\n        total_count := total_count + row_count;\r\n    END LOOP;\r\n\tINSERT INTO temp_total_row_count VALUES (total_count);\r\nEND $$;\r\n\r\nSELECT total_rows FROM temp_total_row_count;\r\n";
        }

        public static class Sqlite
        {
            public const string DELETE_FROM_TABLE_QUERY = "DELETE FROM {0}";
            /// <summary>
            /// This returns one row per column of the named table.
            /// </summary>
            public const string PRAGMA_TABLE_INFO_QUERY = "PRAGMA table_info('{0}')";
            /// <summary>
            /// Slot {1} is the column list and {2} the matching parameter placeholders. On a key
            /// conflict, the old row is replaced.
            /// </summary>
            public const string INSERT_OR_REPLACE_QUERY = "INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})";
            public const string DROP_INDEX = "DROP INDEX {0}_{1}_Index;";
            public const string TABLE_NAMES = "SELECT name FROM sqlite_master WHERE type='table'";
        }
    }
}
