/*
 * One dated point of aggregated performance statistics, with count and size as decimals.
 */
namespace MelveVia.Web.API.DTO.Response;

public class ProjectAggregatedPerformanceStatsDto
{
    public DateTime StatDate { get; set; }
    public decimal Count { get; set; }
    public decimal Size { get; set; }
}
