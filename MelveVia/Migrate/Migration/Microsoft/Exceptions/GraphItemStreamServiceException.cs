/*
 * Graph item stream failure whose message-taking constructors pass the text through the export
 * message builder. The parameterless constructor keeps the default message.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class GraphItemStreamServiceException : Exception
{
    public GraphItemStreamServiceException()
    {
    }

    public GraphItemStreamServiceException(string message) : base(Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public GraphItemStreamServiceException(string message, Exception innerException) : base(Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
