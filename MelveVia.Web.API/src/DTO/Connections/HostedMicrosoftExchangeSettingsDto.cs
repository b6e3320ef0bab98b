/*
 * Carries the settings for a hosted Exchange connection: the chosen provider and platform, the
 * server URL and version, the admin and test-user credentials, and the authentication and
 * credential methods. Both passwords carry the WriteOnlySecret attribute. Apart from the direct
 * EWS URL and the test password, every member is required and must be set when the object is
 * created.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections
{
    public class HostedMicrosoftExchangeSettingsDto : IConnectionSettingsDto
    {
        public required ExchangeVersion ExchangeVersion { get; set; }
        public required HostedExchangeProviderDto SelectedProvider { get; set; }
        public required HostedExchangePlatformDto SelectedPlatform { get; set; }
        public required string AdminUsername { get; set; }
        [WriteOnlySecret]
        public required string AdminPassword { get; set; }
        public required string DomainName { get; set; }
        public required string TestUsername { get; set; }
        public required string ExchangeUrl { get; set; }
        /// <summary>
        /// Unlike ExchangeUrl, this property is optional and stays null when the request omits it.
        /// </summary>
        public string? DirectExchangeEwsUrl { get; set; }
        public required ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }
        public required ExchangeCredentialMethod CredentialMethod { get; set; }
        /// <summary>
        /// The test user's password, which the settings validator requires.
        /// </summary>
        [WriteOnlySecret]
        public string? TestPassword { get; set; }
    }
}
