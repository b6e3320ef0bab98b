/*
 * Turns an incoming Scalix settings DTO into the parameter model used for connection operations,
 * copying five fields.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class ScalixConnectionSettingsToParamsMapper : IMappingService<ScalixConnectionSettingsDto, ScalixSettingsParams>
{
	public ScalixConnectionSettingsToParamsMapper()
	{
	}

	public ScalixSettingsParams Map(ScalixConnectionSettingsDto source)
	{
		// The names match one to one. ServerNames is assigned as it is, with no splitting or
		// trimming.
		return new ScalixSettingsParams
		{
			ServerAddress = source.ServerAddress,
			ServerNames = source.ServerNames,
			AdminUsername = source.AdminUsername,
			AdminPassword = source.AdminPassword,
			TestUsername = source.TestUsername
		};
	}
}
