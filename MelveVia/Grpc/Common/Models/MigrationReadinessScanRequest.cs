using Newtonsoft.Json;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Represents a request for a migration readiness scan.
    /// </summary>
    public class MigrationReadinessScanRequest
    {
        /// <summary>
        /// Retrieves or sets the unique identifier for the item to which the scan applies.
        /// </summary>
        /// <remarks>The identifier is typically used to associate the scan with a specific document or resource. Ensure that the value is properly formatted and conforms to the expected format for the application.</remarks>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the user associated with this instance.
        /// </summary>
        [JsonProperty("userId")]
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets the identifier used for configuration.
        /// </summary>
        [JsonProperty("configurationId")]
        public Guid ConfigurationId { get; set; }

        /// <summary>
        /// Returns or sets the unique identifier for a customer
        /// </summary>
        [JsonProperty("customerId")]
        public Guid CustomerId { get; set; }
    }
}
