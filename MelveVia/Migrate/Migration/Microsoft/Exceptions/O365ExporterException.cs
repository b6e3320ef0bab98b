/*
 * Exporter failure whose message-taking constructors wrap the text with the export message
 * builder.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class O365ExporterException : Exception
{
    public O365ExporterException()
    {
    }

    public O365ExporterException(string message) : base(Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public O365ExporterException(string message, Exception innerException) : base(Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
