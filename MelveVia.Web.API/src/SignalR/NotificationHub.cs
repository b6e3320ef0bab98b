namespace MelveVia.Web.API.SignalR
{
    /// <summary>
    /// How a hub connection hands its token over.
    /// </summary>
    public static class NotificationHub
    {
        /// <summary>
        /// Browsers cannot set headers on a WebSocket, so the SignalR client sends the token in
        /// this query parameter.
        /// </summary>
        public const string ParameterAccessToken = "access_token";
    }
}
