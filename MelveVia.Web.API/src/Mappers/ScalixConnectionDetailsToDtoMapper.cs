/*
 * Turns stored Scalix connection details into the settings DTO the API returns, copying five
 * fields.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

public class ScalixConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsScalixModel, ScalixConnectionSettingsDto>
{
	public ScalixConnectionDetailsToDtoMapper()
	{
	}

	public ScalixConnectionSettingsDto Map(ConnectionDetailsScalixModel source)
	{
		// Username becomes AdminUsername and TestUserName becomes TestUsername. No test password
		// is mapped.
		return new ScalixConnectionSettingsDto
		{
			ServerAddress = source.ServerAddress,
			ServerNames = source.ServerNames,
			AdminUsername = source.Username,
			AdminPassword = source.Password,
			TestUsername = source.TestUserName
		};
	}
}
