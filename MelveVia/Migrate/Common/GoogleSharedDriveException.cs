/*
 * The constructors that take a message run it through ExceptionMessageBuilder.BuildImportException
 * before storing it. The parameterless constructor keeps Exception's default message.
 */
#region Using Directives

using System.Runtime.Serialization;
using MelveVia.Migrate.Common.Exceptions;

#endregion

namespace MelveVia.Migrate.Common;

[Serializable]
public class GoogleSharedDriveException : Exception
{
    #region Constructors and Destructors

    public GoogleSharedDriveException()
    {
    }

    public GoogleSharedDriveException(string? message) :
        base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public GoogleSharedDriveException(string? message, Exception? innerException) :
        base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }

    /// <summary>
    /// Rebuilds the exception from serialized data through the base class, so the stored message
    /// does not pass through the builder again.
    /// </summary>
    protected GoogleSharedDriveException(
        SerializationInfo info,
        StreamingContext context)
        : base(info, context)
    {
    }

    #endregion
}
