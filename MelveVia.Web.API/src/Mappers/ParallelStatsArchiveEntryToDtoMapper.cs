/*
 * Turns one archived parallel-migration statistics entry into a ParallelMigrationItemStatisticsDto
 * by copying its size, status, type and export and import totals.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Mappers;

public class ParallelStatsArchiveEntryToDtoMapper
    : IMappingService<ParallelStatsArchiveEntry, ParallelMigrationItemStatisticsDto>
{
    /// <summary>
    /// A null source throws when SizeImported is read. Two properties change name here:
    /// SizeImported becomes SizeImportedInBytes and TypesToMigrate becomes ParallelItemTypes.
    /// </summary>
    public ParallelMigrationItemStatisticsDto Map(ParallelStatsArchiveEntry source)
    {
        return new ParallelMigrationItemStatisticsDto
        {
            SizeImportedInBytes = source.SizeImported,
            Status = source.Status,
            ParallelItemTypes = source.TypesToMigrate,
            ParallelMigrationType = source.ParallelMigrationType,
            State = source.State,
            TotalExportSuccess = source.TotalExportSuccess,
            TotalExportFailure = source.TotalExportFailure,
            TotalImportSuccess = source.TotalImportSuccess,
            TotalImportFailure = source.TotalImportFailure,
        };
    }
}
