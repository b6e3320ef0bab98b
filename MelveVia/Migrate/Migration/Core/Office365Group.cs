using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Object used when exporting Office 365 Outlook groups including group mailbox and associated Sharepoint document library.
    /// </summary>
    public class Office365Group : ReportingLayoutCategoryAttribute
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Office365Group()
        {
        }
    }
}
