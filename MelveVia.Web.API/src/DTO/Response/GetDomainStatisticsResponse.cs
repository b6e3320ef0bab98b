/*
 * Returns domain and portal statistics, both constructed up front, plus a total duration in
 * milliseconds.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetDomainStatisticsResponse
    {
        public DomainStatisticsDto DomainStatistics { get; set; } = new();

        public PortalStatisticsDto PortalStatisticsDto { get; set; } = new();

        public long TotalDurationMilliseconds { get; set; }
    }
}
