using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The Microsoft identity platform's token response: the OAuth fields and the granted scopes.
    /// </summary>
    public class MicrosoftGraphToken : TokenBase
    {
        [JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
