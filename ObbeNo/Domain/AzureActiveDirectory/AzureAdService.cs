using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.AzureActiveDirectory.Models;

namespace ObbeNo.Domain.AzureActiveDirectory;

/// <summary>
/// Stand-in for Azure AD, the sign-in service (not rebuilt here): this host has no tenant to sign
/// in to or to create applications in, so every request is refused as such a host refuses it, with
/// an <see cref="AzureAdException"/> whose message the portal shows.
/// </summary>
public class AzureAdService : IAzureAdService
{
    private const string NoTenant = "No Azure AD tenant can be reached from this host.";

    public PowerShellReturnOutput CreateAzureAdApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string graphToken, string domain) =>
        throw new AzureAdException(NoTenant);

    public DelegatedADPowerShellReturnOutput CreateAzureAdDelegatedApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string redirectBase) =>
        throw new AzureAdException(NoTenant);

    public void UpdateDelegatedCredentials(int platformConnectionId, string clientId, string clientSecret) =>
        throw new AzureAdException(NoTenant);

    public string GenerateGraphTokenFromDeviceFlow(int platformConnectionId, AzureEnvironment azureEnvironment, string deviceCode, bool isImport) =>
        throw new AzureAdException(NoTenant);

    public object GenerateUserCodeAndDeviceToken(AzureEnvironment azureEnvironment) =>
        throw new AzureAdException(NoTenant);

    public string GenerateOAuth2Link(int platformConnectionId, string clientId, string redirectUri, object state) =>
        throw new AzureAdException(NoTenant);

    public Task FetchAndUploadAuthCode(string code, int platformConnectionId, string redirectUri) =>
        Task.FromException(new AzureAdException(NoTenant));

    public void OnAzureAdApplicationCreated(int platformConnectionId, bool isDelegated, AzureAppResult azureAppResult) =>
        throw new AzureAdException(NoTenant);

    public void OnAzureAdDelegatedApplicationCreated(int platformConnectionId, AzureAppResultDelegated delegatedAppResult) =>
        throw new AzureAdException(NoTenant);
}
