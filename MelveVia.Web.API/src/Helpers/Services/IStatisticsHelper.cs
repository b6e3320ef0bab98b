/*
 * Declares statistics queries: actual statistics for a configuration with item rows and volume-cap
 * info, archived statistics by archive id without that info, and a check that actual statistics
 * exist.
 */
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;

namespace MelveVia.Web.API.Helpers.Services;

public interface IStatisticsHelper
{
    Task<(TotalMigrationStatisticsDto, List<MigrationItemStatisticsDto>, VolumeCapInfoDto)> GetActualStatistics(Guid configurationId, MigrationItemsFilterDto filter);
    (TotalMigrationStatisticsDto, List<MigrationItemStatisticsDto>) GetStatisticsArchive(int archiveId, MigrationItemsFilterDto filter);
    bool IsActualStatisticGenerated(Guid configurationId);
}
