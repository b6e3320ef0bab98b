/*
 * Attribute carrying a display name, category, optional subcategory and sort order for report
 * layout, all fixed at construction and exposed read-only.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class ReportingLayoutAttribute : Attribute
    {
        private readonly string _name;
        private readonly string _category;
        private readonly string _subCategory;
        private readonly float _order;

        /// <summary>
        /// With this overload, SubCategory stays null, and Order is 0 unless given.
        /// </summary>
        public ReportingLayoutAttribute(string displayName, string category, float order = 0)
        {
            _name = displayName;
            _category = category;
            _order = order;
        }

        public ReportingLayoutAttribute(string name, string category, string subCategory, float order = 0)
        {
            _name = name;
            _category = category;
            _subCategory = subCategory;
            _order = order;
        }

        public float Order => _order;

        public string SubCategory => _subCategory;

        public string Category => _category;

        public string Name => _name;
    }
}
