/*
 * SharePoint migration failure that also carries the numeric error code returned by the server.
 * That code survives serialization through a named entry.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class MigrationJobNotFoundException : SharePointMigrationException
{
    /// <summary>
    /// Public code values that callers can compare ServerErrorCode against; the constructors here
    /// do not check them.
    /// </summary>
    public const int JobNotFoundErrorCode = -2147213145;
    public const int JobStatusExpiredErrorCode = -2147213146;
    private readonly int _serverErrorCode;

    public MigrationJobNotFoundException(string message, int serverErrorCode) : base(message)
    {
        _serverErrorCode = serverErrorCode;
    }

    public MigrationJobNotFoundException(string message, int serverErrorCode, Exception innerException) : base(message, innerException)
    {
        _serverErrorCode = serverErrorCode;
    }

    protected MigrationJobNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
        // The key "ServerErrorCode" must match the one written in GetObjectData, or
        // deserialization fails to find the value.
        _serverErrorCode = info.GetInt32("ServerErrorCode");
    }

    public int ServerErrorCode => _serverErrorCode;

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("ServerErrorCode", ServerErrorCode);
    }
}
