/*
 * Exception for group migration that picks its message wrapper from a Direction. The constructors
 * that take a message route it through GetExceptionMessage, so one exception type serves both
 * export and import.
 */
using System;
using System.Runtime.Serialization;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

[Serializable]
public class MicrosoftGroupException : Exception
{
    public MicrosoftGroupException()
    {
    }

    public MicrosoftGroupException(Direction direction, string message)
        : base(GetExceptionMessage(direction, message))
    {
    }

    public MicrosoftGroupException(Direction direction, string message, Exception innerException)
        : base(GetExceptionMessage(direction, message), innerException)
    {
    }

    /// <summary>
    /// Serialized data already holds the wrapped message, so it is not rebuilt here.
    /// </summary>
    protected MicrosoftGroupException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    private static string GetExceptionMessage(Direction direction, string message)
    {
        // Only Direction.Export gets the export wording. Every other Direction value gets the
        // import wording.
        return direction == Direction.Export
            ? ExceptionMessageBuilder.BuildExportException(message)
            : ExceptionMessageBuilder.BuildImportException(message);
    }
}
