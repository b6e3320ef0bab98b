/*
 * Holds one stored authentication record: an id, the connection it belongs to, an identifier, a
 * data string and a timestamp.
 */
namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Models;

public class AuthDataEntry
{
    private int _id;

    public int Id
    {
        get => _id;
        set => _id = value;
    }

    private int _connectionId;

    public int ConnectionId
    {
        get => _connectionId;
        set => _connectionId = value;
    }

    private string? _identifier;

    public string? Identifier
    {
        get => _identifier;
        set => _identifier = value;
    }

    private string? _data;

    public string? Data
    {
        get => _data;
        set => _data = value;
    }

    /// <summary>
    /// The setter neither converts nor checks DateTime.Kind, so callers must supply a UTC value.
    /// </summary>
    private DateTime _timestampUtc;

    public DateTime TimestampUtc
    {
        get => _timestampUtc;
        set => _timestampUtc = value;
    }
}
