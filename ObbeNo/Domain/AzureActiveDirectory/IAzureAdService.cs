using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.AzureActiveDirectory;

/// <summary>
/// Creates, through the service's PowerShell functions, and keeps the Azure AD applications of a
/// Microsoft 365 platform connection, and signs in to Microsoft Graph for it.
/// </summary>
public interface IAzureAdService
{
    PowerShellReturnOutput CreateAzureAdApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string graphToken, string domain);

    DelegatedADPowerShellReturnOutput CreateAzureAdDelegatedApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string redirectBase);

    void UpdateDelegatedCredentials(int platformConnectionId, string clientId, string clientSecret);

    string GenerateGraphTokenFromDeviceFlow(int platformConnectionId, AzureEnvironment azureEnvironment, string deviceCode, bool isImport);

    /// <summary>
    /// The device code flow's start: the user code to enter and the device code to poll with.
    /// </summary>
    object GenerateUserCodeAndDeviceToken(AzureEnvironment azureEnvironment);

    /// <summary>
    /// The authorization link of the delegated application; the state travels through the sign-in.
    /// </summary>
    string GenerateOAuth2Link(int platformConnectionId, string clientId, string redirectUri, object state);

    Task FetchAndUploadAuthCode(string code, int platformConnectionId, string redirectUri);

    void OnAzureAdApplicationCreated(int platformConnectionId, bool isDelegated, AzureAppResult azureAppResult);

    void OnAzureAdDelegatedApplicationCreated(int platformConnectionId, AzureAppResultDelegated delegatedAppResult);
}
