/*
 * Exception for on-premises SharePoint import failures; both message constructors format the text
 * with ExceptionMessageBuilder.BuildImportException rather than the export builder.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.Exceptions;

[Serializable]
public class SharePointOnPremiseImporterException : Exception
{
    /// <summary>
    /// Skips the builder, so Exception's default message applies.
    /// </summary>
    public SharePointOnPremiseImporterException()
    {
    }

    public SharePointOnPremiseImporterException(string message)
        : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public SharePointOnPremiseImporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }
}
