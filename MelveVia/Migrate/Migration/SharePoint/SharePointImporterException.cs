using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
///     SharePointImporter Exception is derived from <see cref="Exception" />.
/// </summary>
[Serializable]
public class SharePointImporterException : Exception
{
    /// <summary>
    ///     Initializes the new instance of the <see cref="SharePointImporterException" /> class.
    /// </summary>
    public SharePointImporterException()
    {
    }

    /// <summary>
    ///     Initializes the new instance of the <see cref="SharePointImporterException" /> class.
    /// </summary>
    /// <param name="message">The error message intimation to user.</param>
    public SharePointImporterException(string message) : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    /// <summary>
    ///     Initializes the new instance of the <see cref="SharePointImporterException" /> class.
    /// </summary>
    /// <param name="message">The error message intimation to user.</param>
    /// <param name="innerException">The thrown exception is contained within its caller's exception.</param>
    public SharePointImporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }
}
