/*
 * Microsoft 365 connection settings layered on IConnectionSettingsDto. The interface holds admin
 * and test account names, the plan and the Azure cloud, and two Exchange endpoint URLs. It also
 * keeps separate client credentials for application permissions (certificate path and password)
 * and for delegated permissions (client id and secret).
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Connections;

public interface IMicrosoft365SettingsDto : IConnectionSettingsDto
{
    public string AdminUsername { get; set; }
    public string DomainName { get; set; }
    public string TestUsername { get; set; }
    public O365Plan Plan { get; set; }
    public AzureEnvironment CloudDeployment { get; set; }
    public string AutodiscoveryServiceUrl { get; set; }
    public string DirectExchangeEwsUrl { get; set; }
    public string ApplicationPermissionsClientId { get; set; }
    public string PfxCertificatePath { get; set; }
    public string PfxCertificatePassword { get; set; }
    public string DelegatedPermissionsClientId { get; set; }
    public string DelegatedPermissionsClientSecret { get; set; }
}
