/*
 * Holds a user id and a permission bit mask for a Zimbra ACL. GetPermissions turns a Zimbra rights
 * letter string into InternalCalendar flag bits, and an extension formats dates for Zimbra.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;

namespace MelveVia.Migrate.Migration.Zimbra
{
    public class ZimbraAcl
    {
        private string _UserId;
        private int _Permission;
        public ZimbraAcl()
        {
        }

        public string UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }
        public int Permission
        {
            get { return _Permission; }
            set { _Permission = value; }
        }
        /// <summary>
        /// Each letter found anywhere in the string ORs in its flags, so order and repeats do not
        /// matter; "rw" gives RIGHTS_READ | RIGHTS_EDIT, and "d" sets both RIGHTS_DELETE and
        /// RIGHTS_ADD_FOLDER. Matching is case-sensitive, an empty string gives 0 and null throws.
        /// </summary>
        public static int GetPermissions(string permission)
        {
            int perm = 0;
            if (permission.Contains("r"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_READ;
            }
            if (permission.Contains("w"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_EDIT;
            }
            if (permission.Contains("i"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_ADD;
            }
            if (permission.Contains("d"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_DELETE;
            }
            if (permission.Contains("a"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_ALL;
            }
            if (permission.Contains("r"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_READ;
            }
            if (permission.Contains("f"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_FREE_BUSY;
            }
            if (permission.Contains("d"))
            {
                perm = perm | Core.InternalCalendar.RIGHTS_ADD_FOLDER;
            }
            return perm;
        }
    }
    public static class ZimbraDateTimeExtensions
    {
        public static string ToZimbraDateString(this DateTime date)
        {
            // The invariant culture keeps the slash separators and digits fixed whatever the
            // current culture is.
            return date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }
    }
}
