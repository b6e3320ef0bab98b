/*
 * Exception for failures when streaming Graph items. The constructors that take a message first
 * pass the text through ExceptionMessageBuilder.BuildExportException, so callers supply only the
 * bare detail.
 */
using System;
using System.Runtime.Serialization;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint.Exceptions;

[Serializable]
public class GraphItemStreamServiceException : Exception
{
    public GraphItemStreamServiceException()
    {
    }

    public GraphItemStreamServiceException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public GraphItemStreamServiceException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }

    /// <summary>
    /// Restores a serialized instance as stored, without running the message builder again.
    /// </summary>
    protected GraphItemStreamServiceException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
