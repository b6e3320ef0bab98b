namespace MelveVia.Web.API.Models
{
    /// <summary>
    /// OAuth2 state to identify for SignalR action OnCreateMicrosoftAdExternalSourceAuthorization.
    /// </summary>
    [Serializable]
    public class MicrosoftAdDelegatedOAuth2StateModel
    {
        /// <summary>
        /// Generated guid token; must be the same when the action is called.
        /// </summary>
        public string VerificationToken { get; set; } = string.Empty;

        /// <summary>
        /// Platform connection id whose delegated token the callback fetches.
        /// </summary>
        public int ConnectionId { get; set; }

        /// <summary>
        /// User id; must coincide when the action is called.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Redirect base uri.
        /// </summary>
        public string RedirectBase { get; set; } = string.Empty;
    }
}
