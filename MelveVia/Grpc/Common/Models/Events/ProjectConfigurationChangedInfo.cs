/*
 * Event payload naming a changed configuration, serialized as "configurationId".
 */
using Newtonsoft.Json;

namespace MelveVia.Grpc.Common.Models.Events;

public class ProjectConfigurationChangedInfo
{
    [JsonProperty("configurationId")]
    public string ConfigurationId { get; set; }
}
