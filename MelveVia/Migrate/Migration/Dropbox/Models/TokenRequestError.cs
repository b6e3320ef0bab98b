/*
 * Maps the error and error_description fields of a failed Dropbox token response body.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Models
{
    public class TokenRequestError
    {
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
