/*
 * Lists the platforms a user can choose for a connection, as DTOs. The connection type picks one
 * of two platform enums. Its values are deduplicated, kept only if they carry a group attribute
 * and no Obsolete attribute, and narrowed further for centralised logging or when the dummy
 * platform feature is off. Each remaining value is then mapped to a DTO from its group attribute.
 * The result is a lazy LINQ sequence, so the feature flag and attributes are read only when the
 * caller enumerates it.
 */
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Attributes;
using MelveVia.Web.API.DTO;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Utils;

namespace MelveVia.Web.API.Helpers.Services
{
    public class ConnectionPlatformProvider : IConnectionPlatformsProvider
    {
        private readonly IFeaturesConfiguration _featuresConfiguration;
        private readonly IAvailableHostedPlatformRepository _availableHostedPlatformRepository;
        private readonly IUserInfoProvider _userInfoProvider;

        public ConnectionPlatformProvider(
            IFeaturesConfiguration featuresConfiguration,
            IAvailableHostedPlatformRepository availableHostedPlatformRepository,
            IUserInfoProvider userInfoProvider)
        {
            _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
            _availableHostedPlatformRepository = availableHostedPlatformRepository ?? throw new ArgumentNullException(nameof(availableHostedPlatformRepository));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        }

        public IEnumerable<PlatformDto> GetConnectionPlatforms(PlatformConnectionType connectionType)
        {
            var platforms = GetPlatforms(connectionType);
            return GetPlatformDtos(platforms);
        }

        /// <summary>
        /// Id is the enum's numeric value, and PlatformName is its enum name. Name, GroupName and
        /// PlatformIds come from the group attribute, and a null PlatformIds becomes an empty list.
        /// </summary>
        private IEnumerable<PlatformDto> GetPlatformDtos(IEnumerable<Enum> platforms)
        {
            return platforms.Select(p =>
            {
                var groupAttr = AttributesHelper.ReadEnumAttribute<PlatformGroupAttribute>(p);

                // Values coming from GetPlatforms have already passed the group attribute filter,
                // so this throw only triggers for values supplied by some other route.
                if (groupAttr is null)
                {
                    throw new ArgumentNullException($"{nameof(groupAttr)} cannot be null. Missing {nameof(PlatformGroupAttribute)} for platform {p}");
                }

                var iconAttr = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>(p);

                var dto = new PlatformDto
                {
                    Id = Convert.ToInt32(p),
                    Name = groupAttr.Description,
                    PlatformName = p.ToString(),
                    GroupName = groupAttr.ProductGroup,
                    PlatformIds = groupAttr.PlatformIds?.ToList() ?? new List<int>()
                };

                return dto;
            });
        }

        private IEnumerable<Enum> GetPlatforms(PlatformConnectionType connectionType)
        {
            // Import and CentralisedLogging share the import enum. Any other connection type
            // throws ArgumentOutOfRangeException before any enumeration starts.
            Type innerType = connectionType switch
            {
                PlatformConnectionType.Export => typeof(MigrationPlatformExport),
                PlatformConnectionType.Import or PlatformConnectionType.CentralisedLogging => typeof(MigrationPlatformImport),
                _ => throw new ArgumentOutOfRangeException(nameof(connectionType), connectionType, null)
            };

            var result = Enum.GetValues(innerType)
                .Cast<Enum>()
                // Other spellings of a platform share its value; each platform is listed once.
                .Distinct()
                .Where(p =>
                {
                    var groupAttr = AttributesHelper.ReadEnumAttribute<PlatformGroupAttribute>(p);
                    return groupAttr is not null;
                })
                .Where(p =>
                {
                    var obsoleteAttribute = AttributesHelper.ReadEnumAttribute<ObsoleteAttribute>(p);
                    return obsoleteAttribute is null;
                });

            // Centralised logging keeps only the import platforms marked with the centralised
            // logging attribute.
            if (connectionType == PlatformConnectionType.CentralisedLogging)
            {
                result = result.Where(p =>
                {
                    var centralisedLoggingAttribute = AttributesHelper.ReadEnumAttribute<PlatformCentralisedLoggingAttribute>(p);
                    return centralisedLoggingAttribute is not null;
                });
            }

            // The dummy export platform is removed unless the feature flag is on. The cast holds
            // because this branch runs only for values of the export enum.
            if (!_featuresConfiguration.FeatureDummyPlatformEnabled && innerType == typeof(MigrationPlatformExport))
            {
                result = result.Where(p => (MigrationPlatformExport)p != MigrationPlatformExport.DummyWebApi);
            }

            return result;
        }
    }
}
