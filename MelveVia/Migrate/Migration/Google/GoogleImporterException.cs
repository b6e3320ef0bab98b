/*
 * Defines the exception thrown when a Google import fails; its message constructors wrap the
 * caller's text with ExceptionMessageBuilder.BuildImportException.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// An exception that occurs during Import
/// </summary>
[Serializable]
public class GoogleImporterException : Exception
{
    /// <summary>
    /// This form sets no message, so the import wrapping is not applied.
    /// </summary>
    public GoogleImporterException() { }
    public GoogleImporterException(string message) 
        : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public GoogleImporterException(string message, Exception innerException) :
        base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }
}
