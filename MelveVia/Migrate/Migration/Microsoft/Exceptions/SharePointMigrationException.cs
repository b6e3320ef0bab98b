/*
 * SharePoint migration failure with optional format arguments and an optional error code.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class SharePointMigrationException : Exception
{
    private string _errorCode;

    public SharePointMigrationException()
    {
    }

    public SharePointMigrationException(string message) : base(message)
    {
    }

    /// <summary>
    /// string.Format throws a FormatException when the placeholders in the format do not match the
    /// args.
    /// </summary>
    public SharePointMigrationException(string format, params object[] args) : base(string.Format(format, args))
    {
    }

    public SharePointMigrationException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// This is the only constructor that sets ErrorCode; all the others leave it null. For example,
    /// code "E1" with message "failed" gives the message "E1 - failed".
    /// </summary>
    public SharePointMigrationException(string code, string message) : base($"{code} - {message}")
    {
        SetErrorCode(code);
    }

    public SharePointMigrationException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException)
    {
    }

    protected SharePointMigrationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    public string ErrorCode => _errorCode;

    private void SetErrorCode(string value)
    {
        _errorCode = value;
    }
}
