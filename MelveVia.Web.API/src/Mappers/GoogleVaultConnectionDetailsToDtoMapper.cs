/*
 * Copies a stored Google Vault connection model into its settings DTO, field by field, with no
 * changes.
 */
using ObbeNo.Domain.ConfigurationModels.Connections;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.Mappers;

public class GoogleVaultConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsGoogleVaultModel, GoogleVaultConnectionSettingsDto>
{
    public GoogleVaultConnectionSettingsDto Map(ConnectionDetailsGoogleVaultModel source)
    {
        // AdminUsername keeps its name here; the Vault parameter mapper later writes it to
        // AdminEmail. GoogleMailLimitedScopes passes through as stored.
        return new GoogleVaultConnectionSettingsDto()
        {
            DomainName = source.DomainName,
            PrivateKeyPath = source.PrivateKeyPath,
            JsonKeyPath = source.JsonKeyPath,
            GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
            ServiceAccountEmailAddress = source.ServiceAccountEmailAddress,
            AdminUsername = source.AdminUsername,
            GoogleMailLimitedScopes = source.GoogleMailLimitedScopes
        };
    }
}
