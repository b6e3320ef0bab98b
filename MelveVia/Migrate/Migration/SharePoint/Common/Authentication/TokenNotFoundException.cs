/*
 * Defines a serializable exception with the usual three constructors, passing any message and
 * inner exception straight to System.Exception.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common.Authentication;

[Serializable]
public class TokenNotFoundException : System.Exception
{
    public TokenNotFoundException()
    {
    }


    public TokenNotFoundException(System.String message)
        : base(message)
    {
    }


    public TokenNotFoundException(System.String message, System.Exception inner)
        : base(message, inner)
    {
    }
}
