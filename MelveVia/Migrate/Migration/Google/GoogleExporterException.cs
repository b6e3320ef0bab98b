/*
 * Defines the exception thrown when a Google export fails; its message constructors wrap the
 * caller's text with ExceptionMessageBuilder.BuildExportException.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// An exception that occurs during Export
/// </summary>
[Serializable]
public class GoogleExporterException : Exception
{
    /// <summary>
    /// This form sets no message, so the export wrapping is not applied.
    /// </summary>
    public GoogleExporterException() {}
    public GoogleExporterException(string message) 
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public GoogleExporterException(string message, Exception innerException) 
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
