using MelveVia.Migrate.Common;

namespace ObbeNo.Domain.AzureActiveDirectory;

/// <summary>
/// Keeps the Azure AD applications that the service's PowerShell functions create for a platform
/// connection.
/// </summary>
public interface IAzureAdService
{
    void OnAzureAdApplicationCreated(int platformConnectionId, bool isDelegated, AzureAppResult azureAppResult);

    void OnAzureAdDelegatedApplicationCreated(int platformConnectionId, AzureAppResultDelegated delegatedAppResult);
}
