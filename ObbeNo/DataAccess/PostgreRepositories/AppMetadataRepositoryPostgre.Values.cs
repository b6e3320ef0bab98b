/*
 * Reads and stores one metadata value per type, keyed by the type's number.
 */
using Dapper;
using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class AppMetadataRepositoryPostgre
{
    /// <summary>
    /// Null when no value is stored for the type.
    /// </summary>
    public string? GetValue(AppMetadataType type)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<string>("SELECT Value FROM AppMetadata WHERE Type = @type", new { type = (int)type });
    }

    /// <summary>
    /// Inserts only when the type has no value yet, then reads back the stored one, so a later call
    /// returns the first value, not its own argument; an empty value throws.
    /// </summary>
    public string AddValue(AppMetadataType type, string value)
    {
        ArgumentException.ThrowIfNullOrEmpty(value);
        using var connection = OpenConnection();
        connection.Execute("INSERT INTO AppMetadata (Type, Value) VALUES (@type, @value) ON CONFLICT (Type) DO NOTHING",
            new { type = (int)type, value });
        return connection.QuerySingle<string>("SELECT Value FROM AppMetadata WHERE Type = @type", new { type = (int)type });
    }
}
