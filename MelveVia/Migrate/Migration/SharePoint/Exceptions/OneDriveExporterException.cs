/*
 * Exception for OneDrive export failures; the message constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException first.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.Exceptions;

[Serializable]
public class OneDriveExporterException : Exception
{
    /// <summary>
    /// Skips the builder and keeps Exception's default message.
    /// </summary>
    public OneDriveExporterException()
    {
    }

    public OneDriveExporterException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public OneDriveExporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
