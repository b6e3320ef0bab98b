/*
 * Describes a category by identifier, display name and CategoryColor value; all three properties
 * are mutable and start at their defaults.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Models
{
    public class MsGraphOutlookCategory
    {
        #region properties

        public string Id { get; set; }
        public string DisplayName { get; set; }
        public CategoryColor Color { get; set; }

        #endregion
    }
}
