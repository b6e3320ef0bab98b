/*
 * Carries the settings for a hosted Exchange connection: admin and test credentials, domain,
 * endpoint URLs, Exchange version, and the authentication and credential methods. The two
 * passwords are marked WriteOnlySecret, and ToString builds its text only from the URL and
 * version.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using FluentValidation;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections;

public class HostedMicrosoftExchangeSettingsDto : IConnectionSettingsDto
{
    [WriteOnlySecret]
    public required string AdminPassword { get; set; }
    public required string AdminUsername { get; set; }
    public required string DomainName { get; set; }
    public required ExchangeVersion ExchangeVersion { get; set; }
    public required string ExchangeUrl { get; set; }
    public required ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }
    public required ExchangeCredentialMethod CredentialMethod { get; set; }
    /// <summary>
    /// These two are the only optional members; every other property must be set in the object
    /// initializer.
    /// </summary>
    public HostedExchangeProviderDto? SelectedProvider { get; set; }
    public HostedExchangePlatformDto? SelectedPlatform { get; set; }
    public required string TestUsername { get; set; }
    [WriteOnlySecret]
    public required string TestPassword { get; set; }
    public required string DirectExchangeEwsUrl { get; set; }

    public override string ToString()
    {
        return $"{ExchangeUrl} / Ver: {ExchangeVersion}";
    }
}
