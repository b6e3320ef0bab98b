/*
 * Carries a web link's url, which Newtonsoft.Json sets through the attributed private setter.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models
{
    public class BoxWebLink : BoxItem
    {
        public const string FieldUrl = "url";

        public BoxWebLink()
        {
        }

        [JsonProperty(FieldUrl)]
        public string Url { get; private set; }
    }
}
