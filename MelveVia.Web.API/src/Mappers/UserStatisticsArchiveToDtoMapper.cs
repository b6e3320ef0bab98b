/*
 * Turns an archived per-user statistics entry into a MigrationItemStatisticsDto, together with one
 * nested row for each source account attached to it. Nullable counters and the imported size fall
 * back to 0. Names, state, status and worker fields pass through unchanged.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Mappers
{
    public class UserStatisticsArchiveToDtoMapper : IMappingService<UserStatisticArchiveEntry, MigrationItemStatisticsDto>
    {
        public MigrationItemStatisticsDto Map(UserStatisticArchiveEntry source)
        {
            // ImportName is filled from UserId, not from a name field. State, Status and SlaveId
            // are copied as they are, so they keep any nulls.
            return new MigrationItemStatisticsDto
            {
                ExportName = source.UserExportName,
                ImportName = source.UserId,

                TotalExportSuccess = source.TotalExportSuccess ?? 0,
                TotalExportFailure = source.TotalExportFailure ?? 0,
                TotalImportSuccess = source.TotalImportSuccess ?? 0,
                TotalImportFailure = source.TotalImportFailure ?? 0,
                SizeImportedInBytes = source.SizeImported ?? 0,
                State = source.State,
                Status = source.Status,
                SlaveId = source.SlaveId,
                MigratingItemsInParallel = source.MigrateItemsInParallel,
                MultipleSourceItemStatistics = source.MultipleSourceAccountDetails
                    .Select(x => new MultipleSourceItemStatistics()
                    {
                        ExportName = x.UserExportName,
                        Status = x.Status,
                        TotalExportSuccess = x.TotalExportSuccess ?? 0,
                        TotalExportFailure = x.TotalExportFailure ?? 0,
                        TotalImportSuccess = x.TotalImportSuccess ?? 0,
                        TotalImportFailure = x.TotalImportFailure ?? 0,
                        SizeImportedInBytes = x.SizeImported ?? 0
                    }).ToList()
            };
        }
    }
}
