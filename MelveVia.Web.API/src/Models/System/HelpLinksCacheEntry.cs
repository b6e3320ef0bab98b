/*
 * Holds a GetHelpLinksResponse together with a generation string. The response starts as a new
 * empty instance, while the generation stays null until a caller sets it, so readers should not
 * assume it is present.
 */
namespace MelveVia.Web.API.Models.System
{
    public class HelpLinksCacheEntry
    {
        private string generation;
        private GetHelpLinksResponse response = new GetHelpLinksResponse();
        public HelpLinksCacheEntry()
        {
        }
        public string Generation
        {
            get
            {
                return generation;
            }
            set
            {
                generation = value;
            }
        }
        public GetHelpLinksResponse Response
        {
            get
            {
                return response;
            }
            set
            {
                response = value;
            }
        }
    }
}
