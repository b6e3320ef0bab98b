/*
 * Carries the settings for a Microsoft 365 connection: the admin and test accounts, the tenant
 * domain, the plan and cloud, the Exchange endpoints, the SharePoint URLs and the application
 * credentials. The first string settings start empty, but TeamSitesUrl and the settings after it
 * start null. Microsoft365ConnectionSettingsValidator checks this object, and two of the secrets
 * are marked WriteOnlySecret.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections
{
  public class Microsoft365ConnectionSettingsDto : IMicrosoft365SettingsDto, IConnectionSettingsDto
  {
    public Microsoft365ConnectionSettingsDto()
    {

    }
    public string AdminUsername { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
    public O365Plan Plan { get; set; }
    public AzureEnvironment CloudDeployment { get; set; }
    public string? AutodiscoveryServiceUrl { get; set; }
    public string? DirectExchangeEwsUrl { get; set; }
    public string TestMicrosoft365GroupEmail { get; set; } = string.Empty;
    public string SharePointAdminUrl { get; set; } = string.Empty;
    /// <summary>
    /// When true, the validator requires TeamSitesUrl and MySitesUrl. When false, it requires both
    /// to be blank.
    /// </summary>
    public bool HybridEnvironment { get; set; }
    /// <summary>
    /// This has no default, so it is null when not supplied. FluentValidation's Empty rule accepts
    /// null, and its NotEmpty rule rejects it.
    /// </summary>
    public string TeamSitesUrl { get; set; }
    public string MySitesUrl { get; set; }
    public string ApplicationPermissionsClientId { get; set; }
    public string PfxCertificatePath { get; set; }
    [WriteOnlySecret()]
    public string PfxCertificatePassword { get; set; }
    public string DelegatedPermissionsClientId { get; set; }
    [WriteOnlySecret()]
    public string DelegatedPermissionsClientSecret { get; set; }
  }
}
