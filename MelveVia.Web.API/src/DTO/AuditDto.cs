/*
 * Shapes one audit record for System.Text.Json output. The customer, email, message and user-agent
 * strings go through SystemTextJsonSanitizeConverter when serialized.
 */
using System.Text.Json.Serialization;
using ObbeNo.Domain.Json;

namespace MelveVia.Web.API.DTO
{
    public class AuditDto
    {
        public int AuditId { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string Customer { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string UserEmail { get; set; }

        /// <summary>
        /// Date is left out of the JSON, so only DateFormatted appears there. Nothing in this class
        /// copies one value into the other.
        /// </summary>
        [JsonIgnore]
        public DateTime Date { get; set; }

        public DateTime DateFormatted { get; set; }

        public string AuditType { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string Message { get; set; }

        public string IpAddress { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string UserAgent { get; set; }
    }
}
