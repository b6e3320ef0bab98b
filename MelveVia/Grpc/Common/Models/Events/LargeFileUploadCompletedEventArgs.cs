/*
 * Completion event for a large file upload, which Newtonsoft.Json reads and writes under camelCase
 * names.
 */
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Grpc.Common.Models.Events;

public class LargeFileUploadCompletedEventArgs
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// StringEnumConverter writes the state as its name, not as its number.
    /// </summary>
    [JsonProperty("state")]
    [JsonConverter(typeof(StringEnumConverter))]
    public LargeFileUploadState State { get; set; }

    [JsonProperty("signedUrl")]
    public string SignedUrl { get; set; }

    [JsonProperty("fileName")]
    public string FileName { get; set; }
}
