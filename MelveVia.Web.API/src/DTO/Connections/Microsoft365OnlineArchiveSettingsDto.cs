/*
 * Holds the settings for a Microsoft 365 online archive connection. These are the same account,
 * tenant, plan, endpoint and credential settings as the full connection settings. It has no
 * SharePoint, hybrid or test group fields.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections
{
  public class Microsoft365OnlineArchiveSettingsDto : IMicrosoft365SettingsDto, IConnectionSettingsDto
  {
    public string AdminUsername { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
    public O365Plan Plan { get; set; }
    public AzureEnvironment CloudDeployment { get; set; }
    /// <summary>
    /// Both Exchange endpoint settings are nullable and have no default.
    /// </summary>
    public string? AutodiscoveryServiceUrl { get; set; }
    public string? DirectExchangeEwsUrl { get; set; }
    public string ApplicationPermissionsClientId { get; set; }
    public string PfxCertificatePath { get; set; }
    [WriteOnlySecret()]
    public string PfxCertificatePassword { get; set; }
    public string DelegatedPermissionsClientId { get; set; }
    [WriteOnlySecret()]
    public string DelegatedPermissionsClientSecret { get; set; }
  }
}
