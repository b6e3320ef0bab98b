/*
 * Holds the settings a request sends for a hosted Exchange connection;
 * HostedMicrosoftExchangeConnectionService maps them onto its details model. Every string except
 * the direct EWS URL defaults to empty, and the provider and platform default to new instances, so
 * an omitted field does not arrive as null.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Common;
using ObbeNo.Domain.Connections.ParameterModels;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// The settings of a connection to Exchange run by a hosting company, as a request gives them.
/// </summary>
public class HostedMicrosoftExchangeSettingsParams : IPlatformConnectionSettingsParams
{
    public ExchangeVersion ExchangeVersion { get; set; }

    public HostedExchangeProvider SelectedProvider { get; set; } = new();

    public HostedExchangePlatform SelectedPlatform { get; set; } = new();

    public string AdminUsername { get; set; } = string.Empty;

    public string AdminPassword { get; set; } = string.Empty;

    public string DomainName { get; set; } = string.Empty;

    public string TestUsername { get; set; } = string.Empty;

    public string ExchangeUrl { get; set; } = string.Empty;

    /// <summary>
    /// Only optional field that can be null; the connection service stores null here as an empty
    /// string.
    /// </summary>
    public string? DirectExchangeEwsUrl { get; set; }

    public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

    public ExchangeCredentialMethod CredentialMethod { get; set; }
}
