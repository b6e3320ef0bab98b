using System.Text.Json.Serialization;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// What a Google service account's JSON key file tells of the account.
/// </summary>
public class JsonFileDataParams
{
    [JsonPropertyName("client_email")]
    public string? ServiceAccountEmail { get; set; }

    [JsonPropertyName("project_id")]
    public string? ProjectId { get; set; }
}
