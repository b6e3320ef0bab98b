using ObbeNo.Domain.ConfigurationModels.Connections;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// A stored platform connection with its settings decrypted.
/// </summary>
public class PlatformConnectionUnencryptedEntry<TDetails> : PlatformConnectionSetting
    where TDetails : ConnectionsDetailsBase
{
    public TDetails Settings { get; set; } = null!;
}
