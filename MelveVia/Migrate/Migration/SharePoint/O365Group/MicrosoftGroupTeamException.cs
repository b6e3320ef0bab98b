/*
 * Exception for group or team failures that passes its message to Exception unchanged, unlike the
 * sibling exceptions that wrap their text with ExceptionMessageBuilder.
 */
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

[Serializable]
public class MicrosoftGroupTeamException : Exception
{
    public MicrosoftGroupTeamException()
    {
    }

    /// <summary>
    /// Callers must include any export or import context in the text themselves.
    /// </summary>
    public MicrosoftGroupTeamException(string message)
        : base(message)
    {
    }

    public MicrosoftGroupTeamException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected MicrosoftGroupTeamException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
