/*
 * Copies the IMAP server address, port, STARTTLS flag and test credentials from the API DTO into
 * connection parameters under the same names, with no validation or conversion; a null source
 * throws NullReferenceException.
 */
using JetBrains.Annotations;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers
{
    [UsedImplicitly]
    public class ImapConnectionSettingsToParamsMapper : IMappingService<ImapConnectionSettingsDto, ImapSettingsParams>
    {
        public ImapSettingsParams Map(ImapConnectionSettingsDto source)
        {
            var result = new ImapSettingsParams
            {
                ServerAddress = source.ServerAddress,
                ServerPort = source.ServerPort,
                StartTls = source.StartTls,
                TestUsername = source.TestUsername,
                TestPassword = source.TestPassword,
            };

            return result;
        }
    }
}
