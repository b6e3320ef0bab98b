/*
 * Microsoft group failure whose message is built with the export or import builder, depending on
 * the migration direction given.
 */
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class MicrosoftGroupException : Exception
{
    public MicrosoftGroupException()
    {
    }

    public MicrosoftGroupException(Direction direction, string message) : base(BuildMessage(direction, message))
    {
    }

    public MicrosoftGroupException(Direction direction, string message, Exception innerException) : base(BuildMessage(direction, message), innerException)
    {
    }

    protected MicrosoftGroupException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Direction.Export selects the export builder, and every other direction selects the import
    /// builder. The serialization constructor skips this step entirely.
    /// </summary>
    private static string BuildMessage(Direction direction, string message)
    {
        return direction == Direction.Export
            ? Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message)
            : Common.Exceptions.ExceptionMessageBuilder.BuildImportException(message);
    }
}
