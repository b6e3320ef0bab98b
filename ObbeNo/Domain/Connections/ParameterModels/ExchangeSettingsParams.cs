/*
 * Carries the settings a request gives for an Exchange server connection and checks none of them.
 * The string members start empty, and the enum and flag members start at their defaults.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to an Exchange server, as a request gives them.
/// </summary>
public class ExchangeSettingsParams : IPlatformConnectionSettingsParams
{
    public ExchangeVersion SelectedExchangeVersion { get; set; }

    /// <summary>
    /// The two URLs are the only nullable members here, and they stay null when nothing sets them.
    /// </summary>
    public string? AutoDiscoveryServiceUrl { get; set; }

    public string? DirectExchangeEwsUrl { get; set; }

    public string AdminUsername { get; set; } = string.Empty;

    public string AdminPassword { get; set; } = string.Empty;

    public string DomainName { get; set; } = string.Empty;

    public string TestUsername { get; set; } = string.Empty;

    public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

    public ExchangeCredentialMethod CredentialMethod { get; set; }

    public bool UseWorkstationCredentials { get; set; }
}
