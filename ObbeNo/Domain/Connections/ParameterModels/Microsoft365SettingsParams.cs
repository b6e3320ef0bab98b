/*
 * Carries a request's settings for a Microsoft 365 tenant connection. It holds the
 * IMicrosoft365SettingsParams members it shares with the online-archive settings, plus SharePoint,
 * hybrid and group members that class lacks. Non-nullable strings start empty, and nullable
 * members stay null when nothing sets them.
 */
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to a Microsoft 365 tenant, as a request gives them.
/// </summary>
public class Microsoft365SettingsParams : IMicrosoft365SettingsParams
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

    /// <summary>
    /// Unlike TeamSitesUrl and MySitesUrl, this URL is non-nullable and starts as an empty string
    /// rather than null.
    /// </summary>
    public string SharePointAdminUrl { get; set; } = string.Empty;

    public bool HybridEnvironment { get; set; }

    public string? TeamSitesUrl { get; set; }

    public string? MySitesUrl { get; set; }

    public string TestMicrosoft365GroupEmail { get; set; } = string.Empty;
}
