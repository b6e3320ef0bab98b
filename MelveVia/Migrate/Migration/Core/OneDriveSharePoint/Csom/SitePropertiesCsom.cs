/*
 * Carries a site's URL and title as plain strings, with no validation or normalization.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Csom
{
    public class SitePropertiesCsom
    {
        private string m_url;
        private string m_title;

        public string Url
        {
            get
            {
                return this.m_url;
            }
            set
            {
                this.m_url = value;
            }
        }
        public string Title
        {
            get
            {
                return this.m_title;
            }
            set
            {
                this.m_title = value;
            }
        }
    }
}
