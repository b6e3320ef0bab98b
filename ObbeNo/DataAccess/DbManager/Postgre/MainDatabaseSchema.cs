using Dapper;
using System.Data;
using System.Reflection;

namespace ObbeNo.DataAccess.DbManager.Postgre;

/// <summary>
/// The main database's schema: the script Schema/MainDatabase.sql, shipped inside this assembly.
/// The script only adds what is missing, so it can run again on a database it already set up;
/// each run is recorded in SchemaVersions.
/// </summary>
public static class MainDatabaseSchema
{
    /// <summary>
    /// The version of the script; raise it with every change to the script.
    /// </summary>
    public const int Version = 5;

    private const string ResourceName = "ObbeNo.DataAccess.Schema.MainDatabase.sql";

    public static string Script
    {
        get
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName)
                ?? throw new InvalidOperationException($"The resource {ResourceName} is missing.");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Runs the script, in one transaction, when the database's recorded version is older than
    /// <see cref="Version"/> or when forced; returns whether it ran.
    /// </summary>
    public static bool EnsureUpToDate(IConnectionFactory connectionFactory, bool force)
    {
        ArgumentNullException.ThrowIfNull(connectionFactory);

        using var connection = connectionFactory.CreateConnection();
        using var transaction = connection.BeginTransaction();
        // Programs that start together take turns.
        connection.Execute("SELECT pg_advisory_xact_lock(hashtext('ObbeNo.DataAccess.MainDatabaseSchema'))", transaction: transaction);
        if (!force && GetVersion(connection, transaction) >= Version)
        {
            return false;
        }

        connection.Execute(Script, transaction: transaction);
        connection.Execute("INSERT INTO SchemaVersions (Version, AppliedOn) VALUES (@Version, now())", new { Version }, transaction);
        transaction.Commit();
        return true;
    }

    /// <summary>
    /// Deletes the newest SchemaVersions row.
    /// </summary>
    public static void ForgetNewestVersion(IConnectionFactory connectionFactory)
    {
        ArgumentNullException.ThrowIfNull(connectionFactory);

        using var connection = connectionFactory.CreateConnection();
        connection.Execute(@"
DO $$ BEGIN
    IF to_regclass('schemaversions') IS NOT NULL THEN
        DELETE FROM SchemaVersions WHERE Id = (SELECT MAX(Id) FROM SchemaVersions);
    END IF;
END $$");
    }

    private static int GetVersion(IDbConnection connection, IDbTransaction transaction)
    {
        return connection.ExecuteScalar<bool>("SELECT to_regclass('schemaversions') IS NOT NULL", transaction: transaction)
            ? connection.ExecuteScalar<int>("SELECT COALESCE(MAX(Version), 0) FROM SchemaVersions", transaction: transaction)
            : 0;
    }
}
