/*
 * Microsoft Teams failure whose message is built with the export or import builder, depending on
 * the migration direction given.
 */
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class MicrosoftTeamException : Exception
{
    public MicrosoftTeamException()
    {
    }

    public MicrosoftTeamException(Direction direction, string message) : base(BuildMessage(direction, message))
    {
    }

    public MicrosoftTeamException(Direction direction, string message, Exception innerException) : base(BuildMessage(direction, message), innerException)
    {
    }

    protected MicrosoftTeamException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Export selects the export builder, and any other direction selects the import builder.
    /// </summary>
    private static string BuildMessage(Direction direction, string message)
    {
        return direction == Direction.Export
            ? Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message)
            : Common.Exceptions.ExceptionMessageBuilder.BuildImportException(message);
    }
}
