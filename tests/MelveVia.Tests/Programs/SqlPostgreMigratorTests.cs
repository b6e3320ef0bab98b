/*
 * Runs the built SqlPostgreMigrator against SQLite files made in the constructor and checks the
 * rows it writes to an empty PostgreSQL database. Other tests call DataMigrateService directly for
 * repeated runs and for its static value and type conversions. The main file holds customers, a
 * project, a configuration, two migration items and a table with no place in the target. A second
 * file, named after the configuration id, holds that batch's user statistics. Dispose drops the
 * batch database, named by the configuration id, then disposes the target and deletes the files.
 */
using System.Data.SQLite;
using Dapper;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Tests.DataAccess;
using Npgsql;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.SqlPostgreMigrator.Services;
using Xunit;

namespace MelveVia.Tests.Programs
{
    // The SQL-to-PostgreSQL migrator (012) copies an older installation's SQLite databases: the
    // main one and, beside it, one per batch named after the batch's configuration id.
    public sealed class SqlPostgreMigratorTests : IDisposable
    {
        /// <summary>
        /// A unique folder per instance keeps the SQLite files of parallel tests apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "migrator_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This id names both the batch's SQLite file and, after migration, the batch's PostgreSQL
        /// database, which Dispose drops by the same name.
        /// </summary>
        private readonly string _configurationId = Guid.NewGuid().ToString();
        /// <summary>
        /// An empty target database; its connection string is what the migrator receives as its
        /// target.
        /// </summary>
        private readonly EmptyPostgresDatabase _target = new();

        public SqlPostgreMigratorTests()
        {
            Directory.CreateDirectory(_folder);
            // The rows carry known values to check after the copy: GUIDs and a DATETIME stored as
            // text, 0/1 booleans, and a Mail column of 1 and 0 that must arrive as true and false.
            // LegacyOnly must not be created in the target.
            Sqlite(MainFile, $"""
                CREATE TABLE Customers (Id GUID PRIMARY KEY, Name TEXT NOT NULL);
                CREATE TABLE Projects (Id GUID PRIMARY KEY, CustomerId GUID NOT NULL, Domain TEXT NOT NULL, CreatedOn DATETIME NOT NULL, CreatedBy GUID NOT NULL, IsArchived BOOLEAN NOT NULL);
                CREATE TABLE Configurations (Id GUID PRIMARY KEY, ProjectId GUID NOT NULL, Name TEXT NOT NULL, CreatedOn DATETIME NOT NULL, CreatedBy GUID NOT NULL);
                CREATE TABLE MigrationItems (Id INTEGER PRIMARY KEY, ConfigurationId GUID NOT NULL, ExportName TEXT, Migrate BOOLEAN NOT NULL, Mail INT NOT NULL, Retired TEXT);
                CREATE TABLE LegacyOnly (Id INTEGER PRIMARY KEY);
                INSERT INTO Customers VALUES ('0b9c3c52-7c1e-4c57-9a55-3f0d2f3c1a01', 'Example Ltd');
                INSERT INTO Projects VALUES ('6f1b2a8e-1d34-4c4e-8a2b-6a7c1e2d3f01', '0b9c3c52-7c1e-4c57-9a55-3f0d2f3c1a01', 'example.com', '2024-03-01 10:15:00', '9a8b7c6d-5e4f-4a3b-2c1d-0e9f8a7b6c01', 0);
                INSERT INTO Configurations VALUES ('{_configurationId}', '6f1b2a8e-1d34-4c4e-8a2b-6a7c1e2d3f01', 'Mail batch', '2024-03-02 08:00:00', '9a8b7c6d-5e4f-4a3b-2c1d-0e9f8a7b6c01');
                INSERT INTO MigrationItems VALUES (7, '{_configurationId}', 'ann@old.example', 1, 1, 'x');
                INSERT INTO MigrationItems VALUES (8, '{_configurationId}', 'bob@old.example', 1, 0, 'y');
                """);
            // States are written as MigrationState's numeric values, so GetFailedUsersCount below
            // finds exactly the one Failed row.
            Sqlite(Path.Combine(_folder, _configurationId + ".db3"), $"""
                CREATE TABLE UserStatistics (UserId VARCHAR(2083) NOT NULL PRIMARY KEY, UserExportName VARCHAR(2083), State INTEGER NOT NULL, TotalImportSuccess INTEGER, SizeImported BIGINT, LastUpdate DATETIME);
                INSERT INTO UserStatistics VALUES ('ann@example.com', 'ann@old.example', {(int)MigrationState.Success}, 118, 1048576, '2024-03-03 09:00:00');
                INSERT INTO UserStatistics VALUES ('bob@example.com', 'bob@old.example', {(int)MigrationState.Failed}, 12, 4096, '2024-03-03 09:05:00');
                """);
        }

        private string MainFile => Path.Combine(_folder, "main.db3");

        private static void Sqlite(string file, string sql)
        {
            // Opening a file-based SQLite connection creates the file if it is missing, which is
            // how both databases come into being.
            using var connection = new SQLiteConnection("Data Source=" + file);
            connection.Open();
            connection.Execute(sql);
        }

        private static (int ExitCode, string Output) Migrate(params string[] arguments)
        {
            var folder = ProgramRun.OutputFolder("SqlPostgreMigrator");
            // The program runs from its own output folder, with arguments given as switch and
            // value pairs.
            return ProgramRun.Run(Path.Combine(folder, "SqlPostgreMigrator.dll"), folder, arguments);
        }

        /// <summary>
        /// Each call opens a fresh connection to the target and reads a single value.
        /// </summary>
        private T Scalar<T>(string sql) => _target.ConnectionFactory.CreateConnection().ExecuteScalar<T>(sql);

        public void Dispose()
        {
            // The batch database is dropped only when the target has a connection string. Npgsql's
            // pools are cleared first so no idle connection of this process stays open, and WITH
            // (FORCE) ends any other.
            if (_target.ConnectionString != null)
            {
                NpgsqlConnection.ClearAllPools();
                PostgresDatabase.Execute(_target.ConnectionString, $"DROP DATABASE IF EXISTS \"{_configurationId}\" WITH (FORCE)");
            }

            _target.Dispose();
            // SQLite's pool is cleared so that no pooled connection keeps the files open when the
            // folder is deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        [PostgresFact]
        public void Copies_the_main_database_and_each_batch_database_into_postgresql()
        {
            // Only the main file is named; the batch file is found beside it through the
            // configuration id.
            var run = Migrate("SourceSwitch", MainFile, "TargetSwitch", _target.ConnectionString);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("Example Ltd", Scalar<string>("SELECT Name FROM Customers"));
            // The zone-less DATETIME text arrives as the same instant in UTC, so the migrator
            // reads stored times as UTC.
            Assert.Equal(new DateTime(2024, 3, 1, 10, 15, 0, DateTimeKind.Utc), Scalar<DateTime>("SELECT CreatedOn FROM Projects").ToUniversalTime());
            Assert.Equal("Mail batch", Scalar<string>($"SELECT Name FROM Configurations WHERE Id = '{_configurationId}'"));
            // string_agg orders by Id so the two rows compare in a fixed order. Each item gives
            // its id, export name, Migrate and Mail, with Mail's 1 and 0 now true and false.
            Assert.Equal("7:ann@old.example:true:true,8:bob@old.example:true:false", Scalar<string>(
                "SELECT string_agg(Id || ':' || ExportName || ':' || Migrate || ':' || Mail, ',' ORDER BY Id) FROM MigrationItems"));

            // The batch's statistics, read as the web API reads them.
            var statistics = new StatisticMigrationRepositoryPostgre(_target.ConnectionFactory);
            // The repository reads from the batch database chosen by configuration id, and the
            // counts 118 and 1048576 must come through as written.
            var ann = statistics.GetUserStatisticEntry(_configurationId, "ann@example.com")!;
            Assert.Equal("ann@old.example", ann.UserExportName);
            Assert.Equal(118, ann.TotalImportSuccess);
            Assert.Equal(1048576, ann.SizeImported);
            Assert.Equal(1, statistics.GetFailedUsersCount(_configurationId));
        }

        [PostgresFact]
        public void A_second_run_adds_no_rows_and_new_rows_take_ids_after_the_copied_ones()
        {
            // Each step runs twice to show that a repeat adds nothing: the row counts stay equal
            // to the source's.
            var service = new DataMigrateService(MainFile, _target.ConnectionString);
            service.MigrateMainDatabase();
            service.MigrateMainDatabase();
            service.MigrateSecondaryDatabases();
            service.MigrateSecondaryDatabases();

            Assert.Equal(2, Scalar<int>("SELECT COUNT(*) FROM MigrationItems"));
            // The insert returns 9, one past the copied ids 7 and 8, so the id sequence continues
            // after the highest copied id.
            Assert.Equal(9, Scalar<int>($"INSERT INTO MigrationItems (ConfigurationId) VALUES ('{_configurationId}') RETURNING Id"));
            Assert.Equal(1, Scalar<int>("SELECT COUNT(*) FROM Customers"));
            // to_regclass gives null for an unknown name, and PostgreSQL folds unquoted names to
            // lower case, so this shows the source-only table was not created.
            Assert.False(Scalar<bool>("SELECT to_regclass('legacyonly') IS NOT NULL"));
            using var batch = _target.ConnectionFactory.CreateConnection(_configurationId);
            // Batch tables keep their mixed-case names, so the query quotes UserStatistics to
            // match them.
            Assert.Equal(2, batch.ExecuteScalar<int>(@"SELECT COUNT(*) FROM ""UserStatistics"""));
        }

        [Fact]
        public void Missing_or_misplaced_arguments_stop_the_program()
        {
            // With only a source, the program stops with MissingArguments. With the switches
            // swapped, it reports MissingSource, so the source pair must come first.
            var missing = Migrate("SourceSwitch", MainFile);
            Assert.NotEqual(0, missing.ExitCode);
            Assert.Contains("MissingArguments", missing.Output);

            var swapped = Migrate("TargetSwitch", "Host=127.0.0.1", "SourceSwitch", MainFile);
            Assert.NotEqual(0, swapped.ExitCode);
            Assert.Contains("MissingSource", swapped.Output);
        }

        [Fact]
        public void Values_take_the_form_of_the_target_column()
        {
            // ConvertValue is steered by the target column's type name. 1, "0" and "True" become
            // booleans, and text becomes a Guid for uuid. Null becomes DBNull, a long becomes an
            // int for integer, and any value becomes its text for text.
            Assert.Equal(true, DataMigrateService.ConvertValue(1L, "boolean"));
            Assert.Equal(false, DataMigrateService.ConvertValue("0", "boolean"));
            Assert.Equal(true, DataMigrateService.ConvertValue("True", "boolean"));
            Assert.Equal(Guid.Parse("0b9c3c52-7c1e-4c57-9a55-3f0d2f3c1a01"), DataMigrateService.ConvertValue("0b9c3c52-7c1e-4c57-9a55-3f0d2f3c1a01", "uuid"));
            Assert.Equal(DBNull.Value, DataMigrateService.ConvertValue(null, "uuid"));
            Assert.Equal(5, DataMigrateService.ConvertValue(5L, "integer"));

            // For timestamp with time zone, text, an Unspecified DateTime and a local DateTime all
            // end as the same UTC instant with Kind Utc: zone-less input is read as UTC and local
            // time is converted. For timestamp without time zone, the Kind stays Unspecified.
            var fromText = (DateTime)DataMigrateService.ConvertValue("2024-03-01 10:15:00", "timestamp with time zone");
            var unspecified = (DateTime)DataMigrateService.ConvertValue(new DateTime(2024, 3, 1, 10, 15, 0), "timestamp with time zone");
            var local = (DateTime)DataMigrateService.ConvertValue(new DateTime(2024, 3, 1, 10, 15, 0, DateTimeKind.Utc).ToLocalTime(), "timestamp with time zone");
            Assert.All(new[] { fromText, unspecified, local }, t => Assert.Equal(new DateTime(2024, 3, 1, 10, 15, 0, DateTimeKind.Utc), t));
            Assert.All(new[] { fromText, unspecified, local }, t => Assert.Equal(DateTimeKind.Utc, t.Kind));
            Assert.Equal(DateTimeKind.Unspecified, ((DateTime)DataMigrateService.ConvertValue("2024-03-01 10:15:00", "timestamp without time zone")).Kind);
            Assert.Equal("42", DataMigrateService.ConvertValue(42L, "text"));
        }

        [Fact]
        public void Batch_tables_get_the_types_the_engine_gives_them_on_postgresql()
        {
            // ToPostgreType maps SQLite declared types. VARCHAR keeps its length, DATETIME becomes
            // TIMESTAMPTZ, GUID becomes UUID and FLOAT becomes DOUBLE PRECISION. BLOB becomes
            // BYTEA and TINYINT becomes BIGINT, while NVARCHAR becomes TEXT and DECIMAL becomes
            // NUMERIC, both losing their size.
            Assert.Equal("VARCHAR(2083)", DataMigrateService.ToPostgreType("varchar(2083)"));
            Assert.Equal("INTEGER", DataMigrateService.ToPostgreType("INTEGER"));
            Assert.Equal("TIMESTAMPTZ", DataMigrateService.ToPostgreType("DATETIME"));
            Assert.Equal("UUID", DataMigrateService.ToPostgreType("GUID"));
            Assert.Equal("BOOLEAN", DataMigrateService.ToPostgreType("BOOLEAN"));
            Assert.Equal("DOUBLE PRECISION", DataMigrateService.ToPostgreType("FLOAT"));
            Assert.Equal("BYTEA", DataMigrateService.ToPostgreType("BLOB"));
            Assert.Equal("BYTEA", DataMigrateService.ToPostgreType(""));
            Assert.Equal("BIGINT", DataMigrateService.ToPostgreType("TINYINT"));
            Assert.Equal("TEXT", DataMigrateService.ToPostgreType("NVARCHAR(50)"));
            Assert.Equal("NUMERIC", DataMigrateService.ToPostgreType("DECIMAL(10,2)"));
        }
    }
}
