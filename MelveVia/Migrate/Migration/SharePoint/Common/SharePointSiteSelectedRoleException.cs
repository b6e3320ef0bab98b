/*
 * Exception for SharePoint site-selected role errors, with the usual empty, message and
 * message-plus-inner-exception constructors.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common;

[Serializable]
public class SharePointSiteSelectedRoleException : Exception
{
    public SharePointSiteSelectedRoleException()
    {
    }

    public SharePointSiteSelectedRoleException(string message) : base(message)
    {
    }

    public SharePointSiteSelectedRoleException(string message, Exception innerException) :
        base(message, innerException)
    {
    }
}
