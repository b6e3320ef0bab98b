/*
 * Holds the JSON error body returned when a token request fails, with Newtonsoft.Json mapping
 * snake_case keys such as error_description onto these properties; any key missing from the
 * response leaves its property null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models
{
    public class GraphTokenError
    {
        #region properties

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// A list of numeric codes rather than a single value, so check it for null before
        /// iterating.
        /// </summary>
        [JsonProperty("error_codes")]
        public IList<int> ErrorCodes { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("trace_id")]
        public string TraceId { get; set; }

        [JsonProperty("correlation_id")]
        public string CorrelationId { get; set; }

        [JsonProperty("error_uri")]
        public string ErrorUri { get; set; }

        #endregion
    }
}
