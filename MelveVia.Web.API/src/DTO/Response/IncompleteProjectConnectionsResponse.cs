/*
 * Wraps one incomplete project. IncompleteProject stays null until assigned.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class IncompleteProjectConnectionsResponse
    {
        public IncompleteProjectConnectionDto IncompleteProject { get; set; }
    }
}
