/*
 * Sets out the members that the Microsoft 365 settings classes share, so code can read a tenant's
 * admin, plan, cloud and sign-in values through one type, whichever class a request used. The URL,
 * client, certificate and secret members are nullable; the rest are not.
 */
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a Microsoft 365 connection (mailboxes or their online archives).
/// </summary>
public interface IMicrosoft365SettingsParams : IPlatformConnectionSettingsParams
{
    string AdminUsername { get; set; }

    string DomainName { get; set; }

    string TestUsername { get; set; }

    O365Plan Plan { get; set; }

    AzureEnvironment CloudDeployment { get; set; }

    string? AutodiscoveryServiceUrl { get; set; }

    string? DirectExchangeEwsUrl { get; set; }

    string? ApplicationPermissionsClientId { get; set; }

    string? PfxCertificatePath { get; set; }

    string? PfxCertificatePassword { get; set; }

    string? DelegatedPermissionsClientId { get; set; }

    string? DelegatedPermissionsClientSecret { get; set; }
}
