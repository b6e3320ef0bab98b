using System.Data.SQLite;
using System.Globalization;
using Dapper;
using NLog;
using Npgsql;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.DbManager.Postgre;

namespace ObbeNo.SqlPostgreMigrator.Services;

/// <summary>
/// Copies the databases of an older installation into PostgreSQL. The source is the main
/// database, a SQLite file as the engine's database layer writes them (DbAccessSqlite); every
/// other SQLite database beside it (*.db3), such as a batch's database named after its
/// configuration id, is a secondary database. The target is the connection string of the main
/// PostgreSQL database; each secondary database goes to the database of its name, in lower case,
/// on the same server, where the engine and the repositories look for it.
/// </summary>
public class DataMigrateService
{
    private const string SecondaryDatabasePattern = "*.db3";

    private static readonly Logger Logger = LogManager.GetLogger(nameof(DataMigrateService));

    private readonly string _source;
    private readonly string _target;

    public DataMigrateService(string source, string target)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(source);
        ArgumentException.ThrowIfNullOrWhiteSpace(target);
        _source = Path.GetFullPath(source);
        _target = target;
    }

    /// <summary>
    /// Brings the target's main schema up to date, then copies the rows of every table that the
    /// source holds too (names match in any case), parents before the tables that refer to them.
    /// Only the columns that both sides have are copied; rows whose key the target already holds
    /// are left as they are.
    /// </summary>
    public void MigrateMainDatabase()
    {
        using var source = OpenSource(_source);
        MainDatabaseSchema.EnsureUpToDate(new PostgreConnectionFactory(new TargetConnectionString(_target)), false);

        using var target = new NpgsqlConnection(_target);
        target.Open();
        var sourceTables = GetSourceTables(source).ToDictionary(t => t, StringComparer.OrdinalIgnoreCase);
        foreach (var (schema, table) in GetTargetTablesInOrder(target))
        {
            if (sourceTables.TryGetValue(table, out var sourceTable))
            {
                CopyTable(source, sourceTable, target, schema, table);
            }
        }
    }

    /// <summary>
    /// Copies each secondary database: creates the target database and the tables it lacks, with
    /// the column types the engine gives them on PostgreSQL, then copies their rows.
    /// </summary>
    public void MigrateSecondaryDatabases()
    {
        var files = Directory.GetFiles(Path.GetDirectoryName(_source)!, SecondaryDatabasePattern)
            .Where(f => !string.Equals(Path.GetFullPath(f), _source, StringComparison.Ordinal))
            .Order(StringComparer.Ordinal);
        foreach (var file in files)
        {
            var databaseName = Path.GetFileNameWithoutExtension(file).ToLower(CultureInfo.InvariantCulture);
            using (var server = new NpgsqlConnection(_target))
            {
                server.Open();
                if (!server.ExecuteScalar<bool>("SELECT EXISTS (SELECT 1 FROM pg_database WHERE datname = @databaseName)", new { databaseName }))
                {
                    server.Execute($"CREATE DATABASE {Quote(databaseName)}");
                }
            }

            using var source = OpenSource(file);
            using var target = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(_target) { Database = databaseName }.ConnectionString);
            target.Open();
            foreach (var table in GetSourceTables(source))
            {
                var columns = source.Query<(long Cid, string Name, string Type, long NotNull, string Default, long Pk)>($"PRAGMA table_info({Quote(table)})").ToList();
                var definitions = columns.Select(c => $"{Quote(c.Name)} {ToPostgreType(c.Type)}{(c.NotNull != 0 ? " NOT NULL" : string.Empty)}").ToList();
                var keys = columns.Where(c => c.Pk > 0).OrderBy(c => c.Pk).Select(c => Quote(c.Name)).ToList();
                if (keys.Count > 0)
                {
                    definitions.Add($"PRIMARY KEY ({string.Join(", ", keys)})");
                }

                target.Execute($"CREATE TABLE IF NOT EXISTS {Quote(table)} ({string.Join(", ", definitions)})");
                CopyTable(source, table, target, "public", table);
            }

            Logger.Info("Secondary database {File} copied to {Database}", file, databaseName);
        }
    }

    /// <summary>
    /// The PostgreSQL type of a column that the engine declared on SQLite: its own SQLite types
    /// first (DbPropertyAccess), then SQLite's affinity rules.
    /// </summary>
    public static string ToPostgreType(string sqliteType)
    {
        var type = (sqliteType ?? string.Empty).Trim().ToUpperInvariant();
        return type switch
        {
            "BOOLEAN" or "BIT" => "BOOLEAN",
            "INTEGER" => "INTEGER",
            "BIGINT" => "BIGINT",
            "DATETIME" => "TIMESTAMPTZ",
            "GUID" => "UUID",
            "NUMERIC" => "NUMERIC",
            _ when type.StartsWith("VARCHAR", StringComparison.Ordinal) => type,
            _ when type.Contains("INT", StringComparison.Ordinal) => "BIGINT",
            _ when type.Contains("CHAR", StringComparison.Ordinal) || type.Contains("CLOB", StringComparison.Ordinal) || type.Contains("TEXT", StringComparison.Ordinal) => "TEXT",
            _ when type.Length == 0 || type.Contains("BLOB", StringComparison.Ordinal) => "BYTEA",
            _ when type.Contains("REAL", StringComparison.Ordinal) || type.Contains("FLOA", StringComparison.Ordinal) || type.Contains("DOUB", StringComparison.Ordinal) => "DOUBLE PRECISION",
            _ => "NUMERIC",
        };
    }

    /// <summary>
    /// A source value in the form that the target column's type takes: SQLite keeps booleans as
    /// numbers and may keep ids and times as text; times are UTC.
    /// </summary>
    public static object ConvertValue(object? value, string dataType)
    {
        if (value is null or DBNull)
        {
            return DBNull.Value;
        }

        var text = value as string;
        switch (dataType)
        {
            case "uuid":
                return value is Guid ? value : Guid.Parse(text ?? Convert.ToString(value, CultureInfo.InvariantCulture)!);
            case "boolean":
                return text is null ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : text == "1" || (text != "0" && bool.Parse(text));
            case "smallint":
                return Convert.ToInt16(value, CultureInfo.InvariantCulture);
            case "integer":
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            case "bigint":
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            case "real":
                return Convert.ToSingle(value, CultureInfo.InvariantCulture);
            case "double precision":
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            case "numeric":
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            case "timestamp with time zone":
            case "timestamp without time zone":
                var time = text is null
                    ? Convert.ToDateTime(value, CultureInfo.InvariantCulture)
                    : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                time = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
                return dataType == "timestamp with time zone" ? time : DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            case "bytea":
                return value as byte[] ?? System.Text.Encoding.UTF8.GetBytes(text ?? Convert.ToString(value, CultureInfo.InvariantCulture)!);
            default:
                return value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture)!;
        }
    }

    private static SQLiteConnection OpenSource(string file)
    {
        var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true, ReadOnly = true }.ConnectionString);
        connection.Open();
        return connection;
    }

    private static List<string> GetSourceTables(SQLiteConnection source)
    {
        return source.Query<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name").ToList();
    }

    /// <summary>
    /// The target's tables, each after the tables its foreign keys refer to.
    /// </summary>
    private static List<(string Schema, string Table)> GetTargetTablesInOrder(NpgsqlConnection target)
    {
        var tables = target.Query<(uint Oid, string Schema, string Table)>(@"
SELECT c.oid, n.nspname, c.relname FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE c.relkind = 'r' AND n.nspname NOT IN ('pg_catalog', 'information_schema') AND n.nspname NOT LIKE 'pg!_%' ESCAPE '!'
ORDER BY n.nspname, c.relname").ToList();
        var references = target.Query<(uint Table, uint Referenced)>("SELECT conrelid, confrelid FROM pg_constraint WHERE contype = 'f' AND conrelid <> confrelid").ToList();

        var ordered = new List<(string, string)>();
        var done = new HashSet<uint>();
        while (done.Count < tables.Count)
        {
            var ready = tables.Where(t => !done.Contains(t.Oid) && references.All(r => r.Table != t.Oid || done.Contains(r.Referenced) || tables.All(x => x.Oid != r.Referenced))).ToList();
            if (ready.Count == 0)
            {
                // Tables that refer to each other: the rest in name order.
                ready = tables.Where(t => !done.Contains(t.Oid)).ToList();
            }

            foreach (var table in ready)
            {
                done.Add(table.Oid);
                ordered.Add((table.Schema, table.Table));
            }
        }

        return ordered;
    }

    /// <summary>
    /// Copies the rows of one table in one transaction, then moves the target's serial sequences
    /// past the copied ids.
    /// </summary>
    private static void CopyTable(SQLiteConnection source, string sourceTable, NpgsqlConnection target, string schema, string table)
    {
        var sourceColumns = source.Query<(long Cid, string Name, string Type, long NotNull, string Default, long Pk)>($"PRAGMA table_info({Quote(sourceTable)})")
            .Select(c => c.Name).ToList();
        var columns = target.Query<(string Name, string DataType, string Default)>(@"
SELECT column_name, data_type, column_default FROM information_schema.columns
WHERE table_schema = @schema AND table_name = @table ORDER BY ordinal_position", new { schema, table })
            .Select(c => (c.Name, c.DataType, c.Default, Source: sourceColumns.FirstOrDefault(s => string.Equals(s, c.Name, StringComparison.OrdinalIgnoreCase))))
            .Where(c => c.Source != null)
            .ToList();
        if (columns.Count == 0)
        {
            return;
        }

        var qualifiedTable = $"{Quote(schema)}.{Quote(table)}";
        var insert = $"INSERT INTO {qualifiedTable} ({string.Join(", ", columns.Select(c => Quote(c.Name)))}) " +
                     $"VALUES ({string.Join(", ", columns.Select((_, i) => "@p" + i))}) ON CONFLICT DO NOTHING";
        var count = 0;
        using (var transaction = target.BeginTransaction())
        using (var select = source.CreateCommand())
        {
            select.CommandText = $"SELECT {string.Join(", ", columns.Select(c => Quote(c.Source!)))} FROM {Quote(sourceTable)}";
            using var reader = select.ExecuteReader();
            while (reader.Read())
            {
                using var command = new NpgsqlCommand(insert, target, transaction);
                for (var i = 0; i < columns.Count; i++)
                {
                    command.Parameters.AddWithValue("p" + i, ConvertValue(reader.GetValue(i), columns[i].DataType));
                }

                count += command.ExecuteNonQuery();
            }

            transaction.Commit();
        }

        foreach (var serial in columns.Where(c => c.Default?.StartsWith("nextval(", StringComparison.Ordinal) == true))
        {
            target.Execute($"SELECT setval(pg_get_serial_sequence(@qualifiedTable, @column), COALESCE(MAX({Quote(serial.Name)}), 1), MAX({Quote(serial.Name)}) IS NOT NULL) FROM {qualifiedTable}",
                new { qualifiedTable, column = serial.Name });
        }

        Logger.Info("{Count} rows of {Table} copied to {Schema}.{TargetTable}", count, sourceTable, schema, table);
    }

    private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    private sealed class TargetConnectionString(string connectionString) : IConnectionStringProvider
    {
        public string GetConnectionString() => connectionString;

        public string Encrypt(string value) => throw new NotSupportedException();
    }
}
