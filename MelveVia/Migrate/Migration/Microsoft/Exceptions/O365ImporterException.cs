/*
 * Importer failure whose message-taking constructors wrap the text with the import message
 * builder.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class O365ImporterException : Exception
{
    public O365ImporterException()
    {
    }

    public O365ImporterException(string message) : base(Common.Exceptions.ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public O365ImporterException(string message, Exception innerException) : base(Common.Exceptions.ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }
}
