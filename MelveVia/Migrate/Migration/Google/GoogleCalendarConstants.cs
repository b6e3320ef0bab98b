/*
 * String values for Google Calendar ACL roles and scope types, grouped in nested classes so
 * callers write names such as Role.Writer or Scope.Domain.
 */
namespace MelveVia.Migrate.Migration.Google
{
    public class GoogleCalendarConstants
    {
        public class Role
        {
            public const string Writer = "writer";
            public const string Reader = "reader"; 
            public const string Owner = "owner";
            public const string FreeBusyReader = "freeBusyReader";
        }
        public class Scope
        {
            public const string User = "user";
            public const string Domain = "domain";
        }
    }
}
