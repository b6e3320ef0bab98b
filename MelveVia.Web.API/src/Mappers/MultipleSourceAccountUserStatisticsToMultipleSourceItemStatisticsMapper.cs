/*
 * Converts one user's multiple-source account statistics into the MultipleSourceItemStatistics
 * DTO. It copies the status and the four export and import success and failure totals.
 * UserExportName is exposed as ExportName and SizeImported as SizeImportedInBytes; the values are
 * copied unchanged.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO;

namespace MelveVia.Web.API.Mappers;

public class MultipleSourceAccountUserStatisticsToMultipleSourceItemStatisticsMapper : IMappingService<MultipleSourceAccountUserStatistics, MultipleSourceItemStatistics>
{
    public MultipleSourceItemStatistics Map(MultipleSourceAccountUserStatistics source)
    {
        return new MultipleSourceItemStatistics
        {
            ExportName = source.UserExportName,
            Status = source.Status,
            TotalExportSuccess = source.TotalExportSuccess,
            TotalExportFailure = source.TotalExportFailure,
            TotalImportSuccess = source.TotalImportSuccess,
            TotalImportFailure = source.TotalImportFailure,
            SizeImportedInBytes = source.SizeImported,
        };
    }
}
