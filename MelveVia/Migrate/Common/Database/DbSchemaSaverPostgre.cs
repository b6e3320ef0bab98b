/*
 * Implements IDbSchemaSaver for PostgreSQL. Server-level commands run from a connection to the
 * "postgres" maintenance database: probing pg_database, creating the database, and dropping it
 * after ending other sessions. After creation it connects to the new database itself to add a
 * case-insensitive ICU collation named ci_collation. The name is lowercased with the invariant
 * culture before every lookup, create and drop, so "MyApp" becomes "myapp" throughout.
 */
using MelveVia.Grpc.Common;
using Dapper;
using Npgsql;
using System.Data;
using System.Globalization;

namespace MelveVia.Migrate.Common.Database
{
    public class DbSchemaSaverPostgre<T, U> : IDbSchemaSaver where T : IDbConnection, new() where U : IDbCommand, new()
    {
        private readonly string _databaseName;
        private readonly string _connectionString;
        private readonly FolderContext _folderContext;
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("DbSchemaSaverPostgre");

        public DbSchemaSaverPostgre(string connectionString, string databaseName, FolderContext folderContext = null)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));

            _databaseName = databaseName;
            _connectionString = connectionString;
            _folderContext = folderContext;
        }

        public bool TestConnection()
        {

            using (IDbConnection dbconnection = new T())
            {
                dbconnection.ConnectionString = _connectionString;

                //calling open will verify if connection valid
                dbconnection.Open();
            }

            return true;
        }

        public bool DatabaseExists()
        {
            using (IDbConnection dbconnection = new T())
            {
                string query = "SELECT 1 FROM pg_database WHERE datname = @databaseName;";
                dbconnection.ConnectionString = BuildMasterPostgresConnectionString();
                // A server that cannot be reached counts as "does not exist" instead of raising an
                // error.
                try
                {
                    dbconnection.Open();
                }
                catch (NpgsqlException)
                {
                    return false;
                }

                // A matching row returns 1, read as true; no row gives a null scalar, which Dapper
                // turns into false.
                return dbconnection.ExecuteScalar<bool>(query, new { databaseName = _databaseName.ToLower(CultureInfo.InvariantCulture) });
            }
        }

        public void RemoveDatabase(bool forceRemoteDbRemove)
        {
            // Dropping requires both an existing database and forceRemoteDbRemove set; otherwise
            // the method returns without changes.
            if (!DatabaseExists() || !forceRemoteDbRemove)

            {
                return;
            }


            using (IDbConnection dbconnection = new T())
            {
                dbconnection.ConnectionString = BuildMasterPostgresConnectionString();
                dbconnection.Open();
                string db = _databaseName.ToLower(CultureInfo.InvariantCulture);

                // PostgreSQL refuses DROP DATABASE while other sessions are connected to it, so
                // those are ended first. pg_backend_pid keeps this session, which sits on the
                // postgres database, out of the list.
                string terminateConnQuery = @"SELECT pg_terminate_backend(pg_stat_activity.pid)
                FROM pg_stat_activity
                WHERE pg_stat_activity.datname = @databaseName
                AND pid <> pg_backend_pid();";
                dbconnection.Execute(terminateConnQuery, new { databaseName = db });

                // Database names cannot be query parameters, so the name is put in a quoted
                // identifier with embedded double quotes doubled, e.g. a"b becomes "a""b".
                string query = string.Format(@"DROP DATABASE ""{0}""", db.Replace("\"", "\"\""));
                dbconnection.Execute(query);

                NpgsqlDataSourceCache.InvalidateDatabase(_connectionString, db);
            }

        }

        public void CreateDatabase()
        {
            if (DatabaseExists())
            {
                return;
            }

            string db = _databaseName.ToLower(CultureInfo.InvariantCulture);

            using (IDbConnection dbconnection = new T())
            {
                dbconnection.ConnectionString = BuildMasterPostgresConnectionString();
                // Quoting keeps the lowercased name exactly as written, so it matches the datname
                // that DatabaseExists looks up.
                string query = string.Format(@"CREATE DATABASE ""{0}""", db.Replace("\"", "\"\""));
                dbconnection.Open();
                dbconnection.Execute(query);
            }

            using IDbConnection dbconnection2 = BuildPostgresConnection(db);
            // Collations belong to one database, so this second connection targets the new
            // database rather than postgres. It is disposed when the method returns.
            dbconnection2.Open();
            // A nondeterministic ICU collation at primary strength compares text ignoring case and
            // accents. The DO block skips creation when the collation already exists, so rerunning
            // is harmless.
            dbconnection2.Execute(@"
DO $$
BEGIN
    IF NOT EXISTS (
        SELECT 1 
        FROM pg_collation 
        WHERE collname = 'ci_collation'
    ) THEN
        CREATE COLLATION ci_collation (provider = icu, locale = 'en-US-u-ks-primary', deterministic = false);
    END IF;
END $$;");
        }

        /// <summary>
        /// Keeps server and credentials from the configured connection string but switches Database
        /// to postgres, for commands that must run outside the target database.
        /// </summary>
        private string BuildMasterPostgresConnectionString()
        {
            var connBuilder = new NpgsqlConnectionStringBuilder(_connectionString)
            {
                Database = "postgres"
            };
            return connBuilder.ConnectionString;
        }

        /// <summary>
        /// Always returns an NpgsqlConnection, whatever T is, pointed at the given database.
        /// </summary>
        private IDbConnection BuildPostgresConnection(string database)
        {
            var builder = new NpgsqlConnectionStringBuilder(_connectionString)
            {
                Database = database
            };

            return new NpgsqlConnection(builder.ConnectionString);


        }

        public void RemoveCacheFiles()
        {
            // Runs only when a FolderContext was supplied, because the constructor leaves it
            // optional.
            if (_folderContext != null)
            {
                SqliteCacheCleaner.RemoveCacheFiles(_databaseName, _folderContext);
            }
        }
    }
}
