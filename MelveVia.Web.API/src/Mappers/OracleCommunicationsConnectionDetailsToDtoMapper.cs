/*
 * Turns stored Oracle Communications connection details into the settings DTO the API returns.
 * Each field is copied directly, with no conversion.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

public class OracleCommunicationsConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsOracleCommunicationsModel, OracleCommunicationsSettingsDto>
{
	public OracleCommunicationsConnectionDetailsToDtoMapper()
	{
	}

	public OracleCommunicationsSettingsDto Map(ConnectionDetailsOracleCommunicationsModel source)
	{
		// Several names change here: Port becomes ServerPort, AdminName becomes AdminUsername and
		// TestName becomes TestUsername. A null source throws when its first property is read.
		return new OracleCommunicationsSettingsDto
		{
			ServerAddress = source.ServerAddress,
			ServerPort = source.Port,
			AdminUsername = source.AdminName,
			AdminPassword = source.AdminPassword,
			TestUsername = source.TestName,
			TestPassword = source.TestPassword,
			StartTls = source.StartTls,
			AuthenticationType = source.AuthenticationType
		};
	}
}
