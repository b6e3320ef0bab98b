using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models
{
    /// <summary>
    /// A group of the enterprise.
    /// </summary>
    public class BoxGroup : BoxEntity
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("group_type")]
        public string GroupType { get; set; }
    }
}
