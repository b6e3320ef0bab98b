/*
 * One dated point in a series of cumulative item counts and sizes for a domain.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class DomainCumulativePerformanceStatisticsDto
	{
		public DateTime Date { get; set; }
		public long Count { get; set; }
		public long Size { get; set; }
	}
}
