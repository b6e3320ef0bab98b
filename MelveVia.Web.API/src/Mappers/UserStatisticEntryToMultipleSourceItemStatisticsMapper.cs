/*
 * Flattens one per-user statistics entry into a MultipleSourceItemStatistics row. Any missing
 * value is replaced with a default, so the row never carries nulls.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Mappers;

public class UserStatisticEntryToMultipleSourceItemStatisticsMapper : IMappingService<UserStatisticEntry, MultipleSourceItemStatistics>
{
    public MultipleSourceItemStatistics Map(UserStatisticEntry source)
    {
        // A null export name or status becomes an empty string, and each null counter or size
        // becomes 0. For example, an entry whose SizeImported is null yields SizeImportedInBytes
        // 0.
        return new MultipleSourceItemStatistics
        {
            ExportName = source.UserExportName ?? string.Empty,
            Status = source.Status ?? string.Empty,
            TotalExportSuccess = source.TotalExportSuccess ?? 0,
            TotalExportFailure = source.TotalExportFailure ?? 0,
            TotalImportSuccess = source.TotalImportSuccess ?? 0,
            TotalImportFailure = source.TotalImportFailure ?? 0,
            SizeImportedInBytes = source.SizeImported ?? 0
        };
    }
}
