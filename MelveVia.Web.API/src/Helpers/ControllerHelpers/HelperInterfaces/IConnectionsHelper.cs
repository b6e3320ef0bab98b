/*
 * Connection reads and deletion: connections with their project counts, plain connection lists,
 * available platforms, and details for one connection looked up by integer id.
 */
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IConnectionsHelper
    {
        GetConnectionsWithProjectCountResponse GetConnectionsWithProjectCount(GetConnectionsWithProjectCountRequest request);
        void DeleteConnection(DeleteConnectionRequest request);
        GetPlatformsResponse GetPlatforms(GetPlatformsRequest request);
        GetConnectionsResponse GetConnections(GetConnectionsRequest request);
        ConnectionDetailsDto GetConnectionDetails(int connectionId);
    }
}
