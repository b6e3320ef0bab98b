/*
 * Builds the hosted Microsoft Exchange connection DTO from stored connection details, including
 * the selected provider with its platform list and the selected platform. Map copies the flat
 * fields and builds the selected platform inline. It then calls MapPlatforms for the provider's
 * list, which builds each platform DTO from the same five fields.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Common;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers
{
    [UsedImplicitly]
    public class HostedMicrosoftExchangeConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsHostedExchangeModel, HostedMicrosoftExchangeSettingsDto>
    {
        public HostedMicrosoftExchangeSettingsDto Map(ConnectionDetailsHostedExchangeModel source)
        {
            // SelectedPlatform, SelectedProvider and the provider's Platforms list must not be
            // null, or reading them throws NullReferenceException. Several names change on the
            // way: AdminName becomes AdminUsername, TestUserName becomes TestUsername,
            // DirectEwsUrl becomes DirectExchangeEwsUrl and SelectedExchangeVersion becomes
            // ExchangeVersion.
            var result = new HostedMicrosoftExchangeSettingsDto()
            {
                ExchangeVersion = source.SelectedExchangeVersion,
                SelectedPlatform = new HostedExchangePlatformDto()
                {
                    Id = source.SelectedPlatform.Id,
                    Name = source.SelectedPlatform.Name,
                    EWSUrl = source.SelectedPlatform.EWSUrl,
                    AutoDiscoveryUrl = source.SelectedPlatform.AutoDiscoveryUrl,
                    ExchangeVersion = source.SelectedPlatform.ExchangeVersion,
                },
                SelectedProvider = new HostedExchangeProviderDto()
                {
                    Name = source.SelectedProvider.Name,
                    Platforms = MapPlatforms(source.SelectedProvider.Platforms)
                },
                AdminUsername = source.AdminName,
                AdminPassword = source.AdminPassword,
                DomainName = source.DomainName,
                TestUsername = source.TestUserName,
                ExchangeUrl = source.ExchangeUrl,
                DirectExchangeEwsUrl = source.DirectEwsUrl,
                AuthenticationMethod = source.AuthenticationMethod,
                CredentialMethod = source.CredentialMethod,
            };

            return result;
        }

        /// <summary>
        /// Returns a new list with one DTO per platform, in source order. A provider with two
        /// platforms yields two DTOs, and an empty list yields an empty list. The selected platform
        /// built in Map is a separate object even when it matches one of these entries.
        /// </summary>
        private List<HostedExchangePlatformDto> MapPlatforms(List<HostedExchangePlatform> platformList)
        {
            var platformListDto = new List<HostedExchangePlatformDto>();
            foreach (var item in platformList)
            {
                platformListDto.Add(new HostedExchangePlatformDto()
                {
                    Id = item.Id,
                    Name = item.Name,
                    EWSUrl = item.EWSUrl,
                    AutoDiscoveryUrl = item.AutoDiscoveryUrl,
                    ExchangeVersion = item.ExchangeVersion
                });
            }

            return platformListDto;
        }
    }
}
