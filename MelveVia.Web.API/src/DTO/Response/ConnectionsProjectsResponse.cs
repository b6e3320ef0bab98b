/*
 * Wraps per-project connection summaries in a list that starts empty rather than null.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class ConnectionsProjectsResponse
	{
		public List<ProjectConnectionsSummaryDto> ConnectionsProjects { get; set; } = [];
	}
}
