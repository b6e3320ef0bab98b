/*
 * Builds the IMAP connection settings DTO from stored connection details: server address, port,
 * STARTTLS flag and test credentials. Port is renamed ServerPort and TestName is renamed
 * TestUsername, and the test password passes through unchanged.
 */
using JetBrains.Annotations;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers
{
    [UsedImplicitly]
    public class ImapConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsImapModel, ImapConnectionSettingsDto>
    {
        public ImapConnectionSettingsDto Map(ConnectionDetailsImapModel source)
        {
            var result = new ImapConnectionSettingsDto()
            {
                ServerAddress = source.ServerAddress,
                ServerPort = source.Port,
                StartTls = source.StartTls,
                TestUsername = source.TestName,
                TestPassword = source.TestPassword,
            };

            return result;
        }
    }
}
