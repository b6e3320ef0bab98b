using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to the online archives of a Microsoft 365 tenant, as a request gives them.
/// </summary>
public class Microsoft365OnlineArchiveSettingsParams : IMicrosoft365SettingsParams
{
    public string AdminUsername { get; set; } = string.Empty;

    public string DomainName { get; set; } = string.Empty;

    public string TestUsername { get; set; } = string.Empty;

    public O365Plan Plan { get; set; }

    public AzureEnvironment CloudDeployment { get; set; }

    public string? AutodiscoveryServiceUrl { get; set; }

    public string? DirectExchangeEwsUrl { get; set; }

    public string? ApplicationPermissionsClientId { get; set; }

    public string? PfxCertificatePath { get; set; }

    public string? PfxCertificatePassword { get; set; }

    public string? DelegatedPermissionsClientId { get; set; }

    public string? DelegatedPermissionsClientSecret { get; set; }
}
