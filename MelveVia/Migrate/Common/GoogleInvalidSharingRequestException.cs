/*
 * Marks a failure by its type alone; its three constructors pass any message and inner exception
 * unchanged to Exception.
 */
namespace MelveVia.Migrate.Common;

[Serializable]
public class GoogleInvalidSharingRequestException : Exception
{
    public GoogleInvalidSharingRequestException()
    {
    }

    public GoogleInvalidSharingRequestException(string? message) : base(message)
    {
    }

    public GoogleInvalidSharingRequestException(string? message, Exception? innerException) : base(
        message, innerException)
    {
    }
}
