/*
 * Holds a tab's entity id and its content, website and remove URLs as four plain string properties
 * that store and return values unchanged, with no check of URL format.
 */
namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public class TabConfiguration
    {
        /// <summary>
        /// No field has an initializer and no constructor is declared, so every property reads null
        /// until it is set.
        /// </summary>
        private string entityId;
        private string contentUrl;
        private string websiteUrl;
        private string removeUrl;

        public string EntityId
        {
            get
            {
                return entityId;
            }

            set
            {
                entityId = value;
            }
        }
        public string ContentUrl
        {
            get
            {
                return contentUrl;
            }

            set
            {
                contentUrl = value;
            }
        }
        public string WebsiteUrl
        {
            get
            {
                return websiteUrl;
            }

            set
            {
                websiteUrl = value;
            }
        }
        public string RemoveUrl
        {
            get
            {
                return removeUrl;
            }

            set
            {
                removeUrl = value;
            }
        }
    }
    
}
