namespace MelveVia.Web.API.Models
{
    /// <summary>
    /// The headers the portal's SignalR client sends with its requests.
    /// </summary>
    public static class SignalRHub
    {
        /// <summary>
        /// The anti-forgery token that the portal gives a request started from its hub connection.
        /// </summary>
        public const string RequestVerificationTokenHeader = "RequestVerificationToken";
    }
}
