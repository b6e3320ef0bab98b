/*
 * Returns user domain statistics with total and filtered record counts. The list starts empty.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetUserDomainStatisticsResponse
    {
        public int TotalRecordsCount { get; set; }

        public int FilteredRecordsCount { get; set; }

        public List<UserDomainStatisticsDto> UserDomainStatistics { get; set; } = new();
    }
}
