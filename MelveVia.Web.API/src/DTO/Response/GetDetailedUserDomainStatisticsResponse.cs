/*
 * Holds per-item-type user domain statistic entries in a list that starts empty.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetDetailedUserDomainStatisticsResponse
    {
        public List<UserDomainStatsItemTypeEntriesDto> ItemTypeEntries { get; set; } = new();
    }
}
