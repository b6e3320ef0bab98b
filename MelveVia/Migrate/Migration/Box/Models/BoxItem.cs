using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Migrate.Migration.Box.Models
{
    /// <summary>
    /// A file, folder or web link of an account, with the fields the service returns for it. Its
    /// JSON names are also the "fields" the readers ask for.
    /// </summary>
    public class BoxItem
    {
        public const BoxType BoxTypeFile = BoxType.file;
        public const BoxType BoxTypeFolder = BoxType.folder;

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BoxType Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("size")]
        public long? Size { get; set; }

        [JsonProperty("sha1")]
        public string Sha1 { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("modified_at")]
        public DateTime? ModifiedAt { get; set; }

        [JsonProperty("parent")]
        public BoxFolder Parent { get; set; }

        /// <summary>
        /// The folders above the item, the root ("All Files") first.
        /// </summary>
        [JsonProperty("path_collection")]
        public BoxCollection<BoxFolder> PathCollection { get; set; }

        [JsonProperty("owned_by")]
        public BoxUser OwnedBy { get; set; }

        /// <summary>
        /// Set from the user's favourites collection, not read from the item.
        /// </summary>
        [JsonIgnore]
        public bool Favorite { get; set; }

        /// <summary>
        /// The item's path from the root: the names of the folders above it and its own, each after
        /// a slash, e.g. "/All Files/Reports/q1.pdf". Just the name when the folders are unknown.
        /// </summary>
        [JsonIgnore]
        public string BuiltPath => PathCollection?.Entries == null
            ? Name
            : string.Concat(PathCollection.Entries.Select(folder => "/" + folder.Name)) + "/" + Name;
    }
}
