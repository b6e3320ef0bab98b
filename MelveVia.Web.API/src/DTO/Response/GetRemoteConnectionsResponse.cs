/*
 * Lists remote connections with a total count kept apart from the list.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetRemoteConnectionsResponse
    {
        public int TotalCount { get; set; }
        public List<RemoteConnectionDto> Items { get; set; } = [];
    }
}
