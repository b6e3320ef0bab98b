namespace MelveVia.Migrate.Migration.Box.Exceptions;

using MelveVia.Migrate.Common.Exceptions;
using System;

/// <summary>
/// BoxUserExporterException class
/// </summary>
/// <seealso cref="System.Exception" />
[Serializable]
public class BoxUserExporterException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BoxUserExporterException"/> class.
    /// </summary>
    public BoxUserExporterException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoxUserExporterException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public BoxUserExporterException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoxUserExporterException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public BoxUserExporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
