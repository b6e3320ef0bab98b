/*
 * Exception raised while importing to OneDrive. The constructors that take a message wrap the text
 * with ExceptionMessageBuilder.BuildImportException, the same builder the O365 importer exception
 * uses.
 */
using System;
using System.Runtime.Serialization;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.Exceptions;

[Serializable]
public class OneDriveImporterException : Exception
{
    /// <summary>
    /// Leaves the base default message untouched, because no builder runs here.
    /// </summary>
    public OneDriveImporterException()
    {
    }

    public OneDriveImporterException(string message)
        : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public OneDriveImporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }

    protected OneDriveImporterException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
