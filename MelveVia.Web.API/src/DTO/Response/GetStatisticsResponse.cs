/*
 * Bundles totals, per-item statistics, volume cap and retry info. The first three start
 * constructed, but RetryFailedItemsInfo has no initialiser and stays null until assigned.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetStatisticsResponse
    {
        public TotalMigrationStatisticsDto TotalMigrationStatistics { get; set; } = new TotalMigrationStatisticsDto();

        public List<MigrationItemStatisticsDto> MigrationItemStatistics { get; set; } = new List<MigrationItemStatisticsDto>();

        public VolumeCapInfoDto VolumeCapInfo { get; set; } = new VolumeCapInfoDto();

        public RetryFailedItemsInfoDto RetryFailedItemsInfo { get; set; }
    }
}
