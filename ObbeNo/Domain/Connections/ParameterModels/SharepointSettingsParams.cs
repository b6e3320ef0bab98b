using ObbeNo.Domain.Authentication;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to an on-premises SharePoint farm, as a request gives them.
/// </summary>
public class SharepointSettingsParams : IPlatformConnectionSettingsParams
{
    public string AdminDetails { get; set; } = string.Empty;

    public string AdminPassword { get; set; } = string.Empty;

    public string DomainName { get; set; } = string.Empty;

    public SharePointVersion SharePointVersion { get; set; }

    public string? SharepointUrl { get; set; }

    public string? TestSharepointSitePathAndLibraryTitle { get; set; }

    public string? MySitesUrl { get; set; }

    public string? TestUsername { get; set; }

    public string? CentralAdministrationUrl { get; set; }
}
