/*
 * Plain data classes that Newtonsoft.Json fills from SharePoint REST responses, with each property
 * bound to its JSON key by JsonProperty. Reading starts at DataWrapper: its "d" object is an
 * ItemCollection whose "results" list holds ListItem2 entries, and each entry may carry a File, a
 * Folder, or both. Files and folders point back to their list item through ItemId, and a folder
 * names its parent only by UniqueId, through FolderRef. The nested types share no state and hold
 * no logic.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

internal sealed class SharePointResponses
{
    public sealed class SpFile
    {
        [JsonProperty("UniqueId")]
        public string? UniqueId { get; set; }

        [JsonProperty("ListItemAllFields")]
        public ItemId? ListItemAllFields { get; set; }

        [JsonProperty("ServerRelativeUrl")]
        public string? ServerRelativeUrl { get; set; }

        /// <summary>
        /// Non-nullable, so a response without "Length" leaves it at 0.
        /// </summary>
        [JsonProperty("Length")]
        public long Length { get; set; }

        [JsonProperty("Properties")]
        public PropertyBag? Properties { get; set; }
    }

    public sealed class ListItem2
    {
        [JsonProperty("File")]
        public SpFile? File { get; set; }

        [JsonProperty("Folder")]
        public Folder? Folder { get; set; }

        /// <summary>
        /// Kept as a raw int rather than an enum, so any number in the JSON is accepted.
        /// </summary>
        [JsonProperty("FileSystemObjectType")]
        public int FileSystemObjectType { get; set; }

        [JsonProperty("UniqueId")]
        public string? UniqueId { get; set; }

        [JsonProperty("UniqueSourceRef")]
        public string? UniqueSourceRef { get; set; }

        [JsonProperty("CloudMigratorOriginId")]
        public string? CloudMigratorOriginId { get; set; }

        [JsonProperty("FileHash")]
        public string? FileHash { get; set; }
    }

    public sealed class FolderRef
    {
        [JsonProperty("UniqueId")]
        public string? UniqueId { get; set; }
    }

    public sealed class Folder
    {
        [JsonProperty("ServerRelativeUrl")]
        public string? ServerRelativeUrl { get; set; }

        [JsonProperty("UniqueId")]
        public string? UniqueId { get; set; }

        [JsonProperty("ListItemAllFields")]
        public ItemId? ListItemAllFields { get; set; }

        [JsonProperty("ParentFolder")]
        public FolderRef? ParentFolder { get; set; }
    }

    public sealed class ItemId
    {
        [JsonProperty("Id")]
        public int Id { get; set; }
    }

    public sealed class PropertyBag
    {
        [JsonProperty("vti_x005f_parentid")]
        public string? VtiParentId { get; set; }
    }

    public sealed class DataWrapper
    {
        [JsonProperty("d")]
        public ItemCollection? Data { get; set; }
    }

    public sealed class ItemCollection
    {
        [JsonProperty("results")]
        public List<ListItem2>? Results { get; set; }

        /// <summary>
        /// Null when the response has no "__next" key.
        /// </summary>
        [JsonProperty("__next")]
        public string? NextPage { get; set; }
    }
}
