using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
///     Exception to notify that an attachment is too large to be exported.
/// </summary>
[Serializable]
public class AttachmentSizeExceededException : Exception
{
    /// <summary>
    /// The message overloads pass their text through the export message builder, so the base
    /// message is not the raw argument.
    /// </summary>
    public AttachmentSizeExceededException() { }

    public AttachmentSizeExceededException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public AttachmentSizeExceededException(string message, Exception innerException) : base(
        ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
