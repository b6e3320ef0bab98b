/*
 * Plain data holder pairing a key with a link string; both start as empty strings rather than null
 * and are read and written through simple property accessors.
 */
namespace MelveVia.Web.API.Models.System
{
    public class HelpLink
    {
        private string key = string.Empty;
        private string link = string.Empty;
        public HelpLink()
        {
        }
        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        public string Link
        {
            get
            {
                return link;
            }
            set
            {
                link = value;
            }
        }
    }
}
