/*
 * Groups one domain's findings: a set of user strings, a map from string keys to sets of strings,
 * and a separately stored member count. Both constructors create an empty Groups map, but Users
 * starts null. GroupMembersCount is never computed from Groups, so it matches them only if callers
 * set it to.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Common.MigrationReadiness
{
    public class DomainItemsResult
    {
        private string _domain;
        private HashSet<string> _users;
        private Dictionary<string, HashSet<string>> _groups;
        private long _GroupMembersCount;

        public DomainItemsResult()
        {
            this.Groups = new Dictionary<string, HashSet<string>>();
        }

        public DomainItemsResult(string domain)
        {
            this.Domain = domain;
            this.Groups = new Dictionary<string, HashSet<string>>();
        }

        public string Domain
        {
            get
            {
                return this._domain;
            }
            set
            {
                this._domain = value;
            }
        }

        public HashSet<string> Users
        {
            get
            {
                return this._users;
            }
            set
            {
                this._users = value;
            }
        }

        public Dictionary<string, HashSet<string>> Groups
        {
            get
            {
                return this._groups;
            }
            set
            {
                this._groups = value;
            }
        }

        public long GroupMembersCount
        {
            get
            {
                return _GroupMembersCount;
            }
            set
            {
                _GroupMembersCount = value;
            }
        }

        public override string ToString()
        {
            // The null-conditional counts print empty quotes for a missing set. A new instance for
            // domain "a" gives Domain: 'a' Users: '' Groups: '0' GroupMembers: '0'.
            return $"Domain: '{Domain}' Users: '{Users?.Count}' Groups: '{Groups?.Count}' GroupMembers: '{GroupMembersCount}'";
        }
    }
}
