using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox
{
    /// <summary>
    /// Class to handle Dropbox API error
    /// </summary>
    public class DropboxError
    {
        /// <summary>
        /// JSON names follow the service's snake_case error body, so renaming a property needs the
        /// attribute kept.
        /// </summary>
        [JsonProperty("error_summary")]
        public string ErrorSummary { get; set; }


        [JsonProperty("error")]
        public Error ErrorDetail { get; set; }

        /// <summary>
        /// Serialize as string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Serializes back to the same snake_case JSON shape.
            return (JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Error Summary
        /// </summary>
        public class Error
        {
            /// <summary>
            /// Leading dot is part of the key the service uses for union tags.
            /// </summary>
            [JsonProperty(".tag")]
            public string Tag { get; set; }

            [JsonProperty("no_account")]
            public string NoAccount { get; set; }

            [JsonProperty("path")]
            public ItemPath Path { get; set; }
        }

        /// <summary>
        /// No item path
        /// </summary>
        public class ItemPath
        {
            /// <summary>
            /// Nested union tag describing why the path lookup failed.
            /// </summary>
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }
    }
}
