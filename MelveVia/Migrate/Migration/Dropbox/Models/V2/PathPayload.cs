using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2
{
    /// <summary>
    /// The argument of a call about one path, sent as JSON.
    /// </summary>
    public class PathPayload
    {
        [JsonProperty("path")]
        public string Path { get; set; }
    }
}
