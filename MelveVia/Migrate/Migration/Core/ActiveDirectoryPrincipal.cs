/*
 * Plain holder for a directory principal's id, address and PrincipalType, with no behaviour beyond
 * get and set.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ActiveDirectoryPrincipal
    {
        private string _id;
        private string _address;
        private PrincipalType _principalType;

        public ActiveDirectoryPrincipal()
        {
        }

        public string Id { get { return _id; } set { _id = value; } }

        public string Address { get { return _address; } set { _address = value; } }

        public PrincipalType PrincipalType { get { return _principalType; } set { _principalType = value; } }
    }
}
