namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to an IMAP server, as a request gives them.
/// </summary>
public class ImapSettingsParams : IPlatformConnectionSettingsParams
{
    public string ServerAddress { get; set; } = string.Empty;

    public int ServerPort { get; set; }

    public bool StartTls { get; set; }

    public string TestUsername { get; set; } = string.Empty;

    public string TestPassword { get; set; } = string.Empty;
}
