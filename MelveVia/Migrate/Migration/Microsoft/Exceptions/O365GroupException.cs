/*
 * Plain exception for group failures; its message is passed through unchanged.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class O365GroupException : Exception
{
    public O365GroupException()
    {
    }

    public O365GroupException(string message) : base(message)
    {
    }

    public O365GroupException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
