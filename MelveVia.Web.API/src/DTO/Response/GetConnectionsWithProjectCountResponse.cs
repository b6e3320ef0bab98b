/*
 * Wraps connections with project counts in a list initialised empty, not null.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetConnectionsWithProjectCountResponse
    {
        public List<ConnectionWithProjectCountDto> Connections { get; set; } = new List<ConnectionWithProjectCountDto>();
    }
}
