/*
 * Subclass of ReportingLayoutCategoryAttribute whose constructor only calls the base constructor
 * and that adds nothing else.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class MailArchive : ReportingLayoutCategoryAttribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MailArchive()
            : base()
        {
        }
    }
}
