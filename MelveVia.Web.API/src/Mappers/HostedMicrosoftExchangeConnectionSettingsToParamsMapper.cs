/*
 * Turns hosted Microsoft Exchange connection settings from the API DTO into connection parameters,
 * rebuilding the selected provider, its platform list and the selected platform as domain objects.
 * The selected platform is built inline in Map, and the list goes through MapPlatformToOptionList.
 * Both paths pass the EWS and autodiscovery URLs through GetStringValue, so a null URL comes out
 * as an empty string.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Common;
using ObbeNo.Domain.Connections;

namespace MelveVia.Web.API.Mappers
{
    [UsedImplicitly]
    public class HostedMicrosoftExchangeConnectionSettingsToParamsMapper : IMappingService<HostedMicrosoftExchangeSettingsDto, HostedMicrosoftExchangeSettingsParams>
    {
        public HostedMicrosoftExchangeSettingsParams Map(HostedMicrosoftExchangeSettingsDto source)
        {
            // The selected provider, its Platforms list and the selected platform must not be
            // null, or reading them throws NullReferenceException. All other strings, such as the
            // admin password and the platform name, are copied as given, null included.
            var result = new HostedMicrosoftExchangeSettingsParams
            {
                ExchangeVersion = source.ExchangeVersion,
                SelectedProvider = new HostedExchangeProvider
                {
                    Name = source.SelectedProvider.Name,
                    Platforms = MapPlatformToOptionList(source.SelectedProvider.Platforms)
                },

                SelectedPlatform = new HostedExchangePlatform
                {
                    Id = source.SelectedPlatform.Id,
                    Name = source.SelectedPlatform.Name,
                    EWSUrl = GetStringValue(source.SelectedPlatform.EWSUrl),
                    AutoDiscoveryUrl = GetStringValue(source.SelectedPlatform.AutoDiscoveryUrl),
                    ExchangeVersion = source.SelectedPlatform.ExchangeVersion
                },

                AdminUsername = source.AdminUsername,
                AdminPassword = source.AdminPassword,
                DomainName = source.DomainName,
                TestUsername = source.TestUsername,
                ExchangeUrl = source.ExchangeUrl,
                DirectExchangeEwsUrl = source.DirectExchangeEwsUrl,
                AuthenticationMethod = source.AuthenticationMethod,
                CredentialMethod = source.CredentialMethod,
            };

            return result;
        }

        /// <summary>
        /// Produces one HostedExchangePlatform per DTO, in the same order; an empty list gives an
        /// empty list.
        /// </summary>
        private List<HostedExchangePlatform> MapPlatformToOptionList(List<HostedExchangePlatformDto> platformList)
        {
            var convertedPlatformList = new List<HostedExchangePlatform>();

            foreach (var item in platformList)
            {
                convertedPlatformList.Add(new HostedExchangePlatform()
                {
                    Id = item.Id,
                    Name = item.Name,
                    EWSUrl = GetStringValue(item.EWSUrl),
                    AutoDiscoveryUrl = GetStringValue(item.AutoDiscoveryUrl),
                    ExchangeVersion = item.ExchangeVersion
                });
            }

            return convertedPlatformList;
        }

        /// <summary>
        /// Only null is replaced. An EWSUrl of null becomes an empty string, while an empty,
        /// whitespace or any other non-null value is returned unchanged.
        /// </summary>
        private string GetStringValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value;
        }
    }
}
