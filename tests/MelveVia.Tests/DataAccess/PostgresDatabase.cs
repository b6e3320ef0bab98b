/*
 * Lets the data-access tests run against a PostgreSQL server named by an environment variable.
 * PostgresFactAttribute skips tests when the variable is unset. The PostgresDatabase fixture
 * creates a database with a unique name on that server and can bring it up to the main schema. It
 * exposes the database's connection string and a connection factory, and drops the database on
 * dispose. Without the variable Name, ConnectionString and ConnectionFactory stay null, and the
 * test classes rely on the skip so they never use them.
 */
using Npgsql;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.DbManager.Postgre;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The data-access tests run against a PostgreSQL server: MELVEVIA_TEST_DATABASE holds a
    // connection string of a role that may create databases (.ci/run sets it). Without it they
    // are skipped.
    public sealed class PostgresFactAttribute : FactAttribute
    {
        public const string Variable = "MELVEVIA_TEST_DATABASE";

        public PostgresFactAttribute()
        {
            // Setting Skip in the constructor makes xUnit report the test as skipped instead of
            // running it.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(Variable)))
            {
                Skip = $"{Variable} is not set.";
            }
        }
    }

    // A new, empty database for one test class, dropped afterwards; with the main schema unless
    // the class asks for an empty one.
    public class PostgresDatabase : IDisposable
    {
        private readonly string _serverConnectionString;

        public PostgresDatabase()
            : this(withSchema: true)
        {
        }

        protected PostgresDatabase(bool withSchema)
        {
            _serverConnectionString = Environment.GetEnvironmentVariable(PostgresFactAttribute.Variable) ?? string.Empty;
            // With no server the fixture stops here, leaving its properties null. Dispose tells
            // this case apart by Name.
            if (_serverConnectionString.Length == 0)
            {
                return;
            }

            // The "N" format gives 32 lower-case hex digits without hyphens, so the name works
            // unquoted in CREATE and DROP.
            Name = "dataaccess_test_" + Guid.NewGuid().ToString("N");
            Execute(_serverConnectionString, $"CREATE DATABASE {Name}");
            // Points the server's connection settings at the new database.
            ConnectionString = new NpgsqlConnectionStringBuilder(_serverConnectionString) { Database = Name }.ConnectionString;
            ConnectionFactory = new PostgreConnectionFactory(new FixedConnectionString(ConnectionString));
            if (withSchema)
            {
                new ConfigurationDbManagerPostgre(ConnectionFactory).EnsureAllDatabasesUpToDate(false);
            }
        }

        public string Name { get; }

        public string ConnectionString { get; }

        public IConnectionFactory ConnectionFactory { get; }

        public void Execute(string sql) => Execute(ConnectionString, sql);

        /// <summary>
        /// Opens a fresh connection for each call. The SQL text may hold several statements
        /// separated by semicolons, as the callers' table setups do.
        /// </summary>
        public static void Execute(string connectionString, string sql)
        {
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            if (Name != null)
            {
                // Idle pooled connections to the database are closed first, so the drop does not
                // find them still attached.
                NpgsqlConnection.ClearAllPools();
                Execute(_serverConnectionString, $"DROP DATABASE IF EXISTS {Name} WITH (FORCE)");
            }
        }

        /// <summary>
        /// Hands the repositories the test database's connection string. Encrypt throws because
        /// nothing here writes an encrypted string.
        /// </summary>
        private sealed class FixedConnectionString(string connectionString) : IConnectionStringProvider
        {
            public string GetConnectionString() => connectionString;

            public string Encrypt(string value) => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// For test classes that create their own tables or databases and need no main schema.
    /// </summary>
    public sealed class EmptyPostgresDatabase : PostgresDatabase
    {
        public EmptyPostgresDatabase()
            : base(withSchema: false)
        {
        }
    }
}
