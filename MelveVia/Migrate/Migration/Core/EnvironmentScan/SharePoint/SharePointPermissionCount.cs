using System.Linq;
using System.Reflection;


namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint
{
    /// <summary>
    /// Permission counts per role.
    /// </summary>
    public class SharePointPermissionCount
    {
        public long FullControl { get; set; }
        public long Design { get; set; }
        public long Edit { get; set; }
        public long Contribute { get; set; }
        public long Read { get; set; }
        public long NotFound { get; set; }
        public long Viewer { get; set; }

        public SharePointPermissionCount()
        { }

        /// <summary>
        /// Sums every long property found by reflection, so a long property added here or in a
        /// subclass is counted too. NotFound is included, so FullControl 2, Read 3, NotFound 1
        /// totals 6.
        /// </summary>
        public long GetTotalCount()
        {
            long sum = 0;
            foreach (var fieldInfo in GetType().GetProperties().Where(c => c.PropertyType == typeof(long)))
            {
                // The unboxing cast is valid only because the filter keeps long properties alone.
                var value = (long) fieldInfo.GetValue(this);
                sum += value;
            }
            return sum;
        }
    }

    /// <summary>
    /// Normally total counts, but also detailed counts
    /// per target user and folder combination.
    /// </summary>
    public class SharePointPermissionCountDetail : SharePointPermissionCount
    {
        /// <summary>
        /// Formatted version of target user (user name or email address)
        /// </summary>
        public string SharedWith { get; set; }
        /// <summary>
        /// Login name
        /// </summary>
        public string SharedWithLogin { get; set; }

        public string LibraryName { get; set; }

        public string PrincipalType { get; set; }

        public string RoleType { get; set; }

    }
}
