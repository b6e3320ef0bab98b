/*
 * Defines a serializable exception that adds no data beyond Exception's message and inner
 * exception, set through the three standard constructors.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common.Authentication;

[Serializable]
public class InvalidGrantException : System.Exception
{
    public InvalidGrantException()
    {
    }


    public InvalidGrantException(System.String message)
        : base(message)
    {
    }


    public InvalidGrantException(System.String message, System.Exception inner)
        : base(message, inner)
    {
    }
}
