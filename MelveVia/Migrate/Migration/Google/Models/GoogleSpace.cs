/*
 * Adds import-mode and creation-time fields, serialized by Newtonsoft.Json, to the Google Chat
 * Space model.
 */
using Google.Apis.HangoutsChat.v1.Data;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Google.Models
{
    public class GoogleSpace : Space
    {
        [JsonProperty("importMode")]
        public bool ImportMode { get; set; }

        /// <summary>
        /// Held as a plain string, so the value is not parsed as a date.
        /// </summary>
        [JsonProperty("createTime")]
        public string CreateTime { get; set; }
    }
}
