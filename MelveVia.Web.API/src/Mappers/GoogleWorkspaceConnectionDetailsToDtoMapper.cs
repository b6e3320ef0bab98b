/*
 * Builds the Google Workspace connection settings DTO from the stored connection details model,
 * copying domain, admin, authentication and key-path values; AdminUsername on the model becomes
 * AdminUserName on the DTO.
 */
using JetBrains.Annotations;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers
{
    [UsedImplicitly]
    public class GoogleWorkspaceConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsGoogleAppsModel, GoogleWorkspaceConnectionSettingsDto>
    {
        public GoogleWorkspaceConnectionSettingsDto Map(ConnectionDetailsGoogleAppsModel source)
        {
            // Key paths are copied only as path strings, and no file is read here; a null source
            // throws NullReferenceException on the first property read.
            var result = new GoogleWorkspaceConnectionSettingsDto()
            {
                DomainName = source.DomainName,
                AdminUserName = source.AdminUsername,
                GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
                ServiceAccountEmailAddress = source.ServiceAccountEmailAddress,
                PrivateKeyPath = source.PrivateKeyPath,
                JsonKeyPath = source.JsonKeyPath,
                GoogleMailLimitedScopes = source.GoogleMailLimitedScopes
            };

            return result;
        }
    }
}
