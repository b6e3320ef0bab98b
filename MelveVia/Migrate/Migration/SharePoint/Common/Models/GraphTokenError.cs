/*
 * Maps a JSON error body with keys such as error, error_description and error_codes onto
 * properties through Newtonsoft.Json attributes; keys absent from the JSON leave their property at
 * null.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class GraphTokenError
    {
       
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Filled from a JSON array of numbers; when the key is absent the list is null, not empty.
        /// </summary>
        [JsonProperty("error_codes")]
        public IList<int> ErrorCodes { get; set; }

        /// <summary>
        /// Kept as the raw string from the JSON, not parsed into a date.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("trace_id")]
        public string TraceId { get; set; }

        [JsonProperty("correlation_id")]
        public string CorrelationId { get; set; }

        [JsonProperty("error_uri")]
        public string ErrorUri { get; set; }
    }
}
