/*
 * Holds item metadata read by Newtonsoft.Json from JSON with camelCase keys.
 */
using System;
using Newtonsoft.Json;

internal sealed class ItemMetadata
{
    /// <summary>
    /// Both DateTime properties are non-nullable, so missing dates stay DateTime.MinValue while
    /// absent strings stay null.
    /// </summary>
    [JsonProperty("createdDateTime")]
    public DateTime CreatedDateTime { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("lastModifiedDateTime")]
    public DateTime LastModifiedDateTime { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("webUrl")]
    public string? WebUrl { get; set; }

    [JsonProperty("displayName")]
    public string? DisplayName { get; set; }
}
