/*
 * Exception raised on the import side. The constructors that take a message wrap the text with
 * ExceptionMessageBuilder.BuildImportException before handing it to Exception.
 */
using System;
using System.Runtime.Serialization;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.Exceptions;

[Serializable]
public class O365ImporterException : Exception
{
    public O365ImporterException()
    {
    }

    public O365ImporterException(string message)
        : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public O365ImporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }

    /// <summary>
    /// Rebuilds from serialized data as stored, with no import wrapping applied again.
    /// </summary>
    protected O365ImporterException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
