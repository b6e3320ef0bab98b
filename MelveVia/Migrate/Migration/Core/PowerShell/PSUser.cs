/*
 * Holds a user's principal name, first name and last name as independent settable strings. None is
 * required, and no property is derived from another.
 */
namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public class PSUser
    {
        private string _userPrincipalName;
        private string _firstName;
        private string _lastName;

        public PSUser()
        {
        }

        public string UserPrincipalName
        {
            get => _userPrincipalName;
            set => _userPrincipalName = value;
        }

        public string FirstName
        {
            get => _firstName;
            set => _firstName = value;
        }

        public string LastName
        {
            get => _lastName;
            set => _lastName = value;
        }
    }
}
