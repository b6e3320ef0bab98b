namespace MelveVia.Web.API.Models.System
{
    /// <summary>
    /// Getting help links (system settings HelpLinks) response model.
    /// </summary>
    public class GetHelpLinksResponse
    {
        /// <summary>
        /// Both fields start non-null, so an empty response serializes as an empty base url and an
        /// empty list.
        /// </summary>
        private string _baseUrl = string.Empty;
        private List<HelpLink> _links = new List<HelpLink>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GetHelpLinksResponse"/> class.
        /// </summary>
        public GetHelpLinksResponse()
        {
        }

        /// <summary>
        /// Gets or sets the application base Url.
        /// </summary>
        /// <value>
        /// The base url.
        /// </value>
        public string BaseUrl
        {
            get => _baseUrl;
            set => _baseUrl = value;
        }

        /// <summary>
        /// Gets or sets the collection of the help links.
        /// </summary>
        /// <value>
        /// The help links models <see cref="HelpLink"/>.
        /// </value>
        public List<HelpLink> Links
        {
            get => _links;
            // The setter accepts null, so Links can be null after assignment even though it starts
            // as an empty list.
            set => _links = value;
        }
    }
}
