/*
 * Aggregates domain-wide item totals and average rates per second, plus breakdowns by item type,
 * cumulative totals over time and rate statistics; each list starts empty rather than null.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class DomainStatisticsDto
	{
		public long TotalItemsSizeBytes { get; set; }
		public long TotalItemsCount { get; set; }
		public double AverageItemsSec { get; set; }
		public double AverageBytesSec { get; set; }

		public List<ItemTypeDomainStatisticsDto> ItemTypeStats { get; set; } = new();
		public List<DomainCumulativePerformanceStatisticsDto> CumulativeStats { get; set; } = new();
		public List<ProjectAggregatedPerformanceStatsDto> RateStats { get; set; } = new();
	}
}
