/*
 * Turns an incoming Oracle Communications settings DTO into the parameter model used for
 * connection operations. Each of the eight fields is copied directly.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class OracleCommunicationsConnectionSettingsToParamsMapper : IMappingService<OracleCommunicationsSettingsDto, OracleCommunicationsSettingsParams>
{
	public OracleCommunicationsConnectionSettingsToParamsMapper()
	{
	}

	public OracleCommunicationsSettingsParams Map(OracleCommunicationsSettingsDto source)
	{
		// The names match one to one, so every DTO field set by the details mapper carries through
		// here unchanged, passwords included.
		return new OracleCommunicationsSettingsParams
		{
			ServerAddress = source.ServerAddress,
			ServerPort = source.ServerPort,
			AdminUsername = source.AdminUsername,
			AdminPassword = source.AdminPassword,
			TestUsername = source.TestUsername,
			TestPassword = source.TestPassword,
			StartTls = source.StartTls,
			AuthenticationType = source.AuthenticationType
		};
	}
}
