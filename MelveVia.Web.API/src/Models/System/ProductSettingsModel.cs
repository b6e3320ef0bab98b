/*
 * Carries product settings as plain properties: a version string, three boolean flags, a hub URL
 * string and a key string. String fields start as empty strings and booleans as false, so a
 * freshly constructed instance returns no null strings until a caller assigns one.
 */
namespace MelveVia.Web.API.Models.System
{
    public class ProductSettingsModel
    {
        private string version = string.Empty;
        private bool isDevMode;
        private bool isHosted;
        /// <summary>
        /// Kept only as a string; nothing in this class checks that it is a well-formed URL.
        /// </summary>
        private string hubUrlSignalR = string.Empty;
        private bool isO365Only;
        /// <summary>
        /// Stored and returned exactly as assigned; this class does no validation or masking of the
        /// value.
        /// </summary>
        private string zendeskKey = string.Empty;
        public ProductSettingsModel()
        {
        }
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }
        public bool IsDevMode
        {
            get
            {
                return isDevMode;
            }
            set
            {
                isDevMode = value;
            }
        }
        public bool IsHosted
        {
            get
            {
                return isHosted;
            }
            set
            {
                isHosted = value;
            }
        }
        public string HubUrlSignalR
        {
            get
            {
                return hubUrlSignalR;
            }
            set
            {
                hubUrlSignalR = value;
            }
        }
        public bool IsO365Only
        {
            get
            {
                return isO365Only;
            }
            set
            {
                isO365Only = value;
            }
        }
        public string ZendeskKey
        {
            get
            {
                return zendeskKey;
            }
            set
            {
                zendeskKey = value;
            }
        }
    }
}
