/*
 * Result of a delegated Office OAuth2 flow for a connection and user, with camelCase JSON names
 * and an error message.
 */
using Newtonsoft.Json;

namespace MelveVia.Grpc.Common.Models.Events;

public class OfficeDelegatedOAuth2CompletedEvent
{
    [JsonProperty("connectionId")]
    public int ConnectionId { get; set; }

    [JsonProperty("userId")]
    public Guid UserId { get; set; }
    
    [JsonProperty("success")]
    public bool Success { get; set; }
    
    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; }
}
