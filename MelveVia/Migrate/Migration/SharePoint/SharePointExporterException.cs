using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
///     SharePointExporter Exception is derived from <see cref="Exception" />.
/// </summary>
[Serializable]
public class SharePointExporterException : Exception
{
    /// <summary>
    ///     Initializes the new instance of the <see cref="SharePointExporterException" /> class.
    /// </summary>
    public SharePointExporterException()
    {
    }

    /// <summary>
    ///     Initializes the new instance of the <see cref="SharePointExporterException" /> class.
    /// </summary>
    /// <param name="message">The error message intimation to user.</param>
    public SharePointExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    /// <summary>
    ///     Initializes the new instance of the <see cref="SharePointExporterException" /> class.
    /// </summary>
    /// <param name="message">The error message intimation to user.</param>
    /// <param name="innerException">The thrown exception is contained within its caller's exception.</param>
    public SharePointExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
