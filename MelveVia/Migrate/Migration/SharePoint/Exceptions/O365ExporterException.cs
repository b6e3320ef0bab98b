/*
 * Exception raised on the export side. The constructors that take a message wrap the text with
 * ExceptionMessageBuilder.BuildExportException before handing it to Exception.
 */
using System;
using System.Runtime.Serialization;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.Exceptions;

[Serializable]
public class O365ExporterException : Exception
{
    /// <summary>
    /// Keeps the base default message, and no builder call happens.
    /// </summary>
    public O365ExporterException()
    {
    }

    public O365ExporterException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public O365ExporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }

    protected O365ExporterException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
