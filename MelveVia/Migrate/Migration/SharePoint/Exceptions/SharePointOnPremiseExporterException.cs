/*
 * Exception for on-premises SharePoint export failures; both message constructors format the text
 * with ExceptionMessageBuilder.BuildExportException, the same builder the OneDrive exporter
 * exception uses.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.Exceptions;

[Serializable]
public class SharePointOnPremiseExporterException : Exception
{
    /// <summary>
    /// Skips the builder and keeps Exception's default message.
    /// </summary>
    public SharePointOnPremiseExporterException()
    {
    }

    public SharePointOnPremiseExporterException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public SharePointOnPremiseExporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
