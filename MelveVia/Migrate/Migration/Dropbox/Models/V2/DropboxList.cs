/*
 * Paging fields for list responses: while HasMore is true, Cursor continues the listing.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2;

public class DropboxList
{
    [JsonProperty("has_more")]
    public bool HasMore { get; set; }

    [JsonProperty("cursor")]
    public string? Cursor { get; set; }
}
