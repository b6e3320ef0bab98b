using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models
{
    /// <summary>
    /// A folder, with the page of items the service lists in it.
    /// </summary>
    public class BoxFolder : BoxItem
    {
        /// <summary>
        /// The id of an account's root folder.
        /// </summary>
        public const string RootFolderId = "0";

        [JsonProperty("item_collection")]
        public BoxCollection<BoxItem> ItemCollection { get; set; }

        /// <summary>
        /// Null when the field was absent from the JSON.
        /// </summary>
        [JsonProperty("has_collaborations")]
        public bool? HasCollaborations { get; set; }
    }
}
