namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to a Dropbox team, as a request gives them.
/// </summary>
public class DropboxSettingsParams : IPlatformConnectionSettingsParams
{
    public string TeamAdminEmailAddress { get; set; } = string.Empty;

    public string TestUserName { get; set; } = string.Empty;

    public string AuthorisationCode { get; set; } = string.Empty;
}
