/*
 * Turns one archived total-statistics entry into the migration statistics DTO, adding derived
 * percentages to the raw counts. Map first asks the entry for its four overall totals: export and
 * import successes and failures. It then sums each pair to get the attempted totals used as
 * denominators. The percentages, the byte sizes and every per-item-type counter go into the DTO,
 * with the nullable stored values replaced by zero, and the link parser statistics are passed
 * through as they are.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Mappers
{
    public class TotalStatisticsArchiveEntryToDtoMapper : IMappingService<TotalStatisticArchiveEntry, TotalMigrationStatisticsDto>
    {
        public TotalMigrationStatisticsDto Map(TotalStatisticArchiveEntry source)
        {
            // The four overall totals come from the entry's own Calculate methods rather than from
            // the per-type fields copied below, so the DTO's totals follow whatever those methods
            // include. Each is read once and reused for both the sums and the count fields.
            var exportSuccess = source.CalculateTotalExportSuccess();
            var exportFailure = source.CalculateTotalExportFailure();
            var importSuccess = source.CalculateTotalImportSuccess();
            var importFailure = source.CalculateTotalImportFailure();

            // Attempted totals are the denominators. With 90 export successes and 10 failures,
            // totalExport is 100, giving 90.0 and 10.0 percent. The success and failure
            // percentages of one direction therefore add up to 100 whenever that total is
            // positive.
            var totalExport = exportSuccess + exportFailure;
            var totalImport = importSuccess + importFailure;

            // Each percentage is guarded so a total of zero or less gives 0.0 instead of the NaN
            // that 0.0/0.0 would produce. The cast to double makes the division floating point, so
            // 1 success and 2 failures gives about 33.33. Nullable sizes and per-type counters use
            // ?? 0, so a missing value is reported as zero rather than null and cannot be told
            // apart from a true zero.
            var dto = new TotalMigrationStatisticsDto
            {
                TotalSizeExportedInBytes = source.SizeExported ?? 0,
                TotalSizeImportedInBytes = source.SizeImported ?? 0,
                ExportSuccessPercentage = totalExport > 0 ? (double)exportSuccess / totalExport * 100.0 : 0.0,
                ExportFailurePercentage = totalExport > 0 ? (double)exportFailure / totalExport * 100.0 : 0.0,
                ImportSuccessPercentage = totalImport > 0 ? (double)importSuccess / totalImport * 100.0 : 0.0,
                ImportFailurePercentage = totalImport > 0 ? (double)importFailure / totalImport * 100.0 : 0.0,
                TotalExportSuccess = exportSuccess,
                TotalExportFailure = exportFailure,
                TotalImportSuccess = importSuccess,
                TotalImportFailure = importFailure,
                ItemTypeStatistics = new ItemTypeStatisticsDto
                {
                    EmailExportSuccess = source.EmailExportSuccess ?? 0,
                    EmailExportFailure = source.EmailExportFailure ?? 0,
                    EmailImportSuccess = source.EmailImportSuccess ?? 0,
                    EmailImportFailure = source.EmailImportFailure ?? 0,
                    AppointmentExportSuccess = source.AppointmentExportSuccess ?? 0,
                    AppointmentExportFailure = source.AppointmentExportFailure ?? 0,
                    AppointmentImportSuccess = source.AppointmentImportSuccess ?? 0,
                    AppointmentImportFailure = source.AppointmentImportFailure ?? 0,
                    ContactExportSuccess = source.ContactExportSuccess ?? 0,
                    ContactExportFailure = source.ContactExportFailure ?? 0,
                    ContactImportSuccess = source.ContactImportSuccess ?? 0,
                    ContactImportFailure = source.ContactImportFailure ?? 0,
                    ChatMessageExportSuccess = source.ChatMessageExportSuccess ?? 0,
                    ChatMessageExportFailure = source.ChatMessageExportFailure ?? 0,
                    ChatMessageImportSuccess = source.ChatMessageImportSuccess ?? 0,
                    ChatMessageImportFailure = source.ChatMessageImportFailure ?? 0,
                    GroupExportSuccess = source.GroupExportSuccess ?? 0,
                    GroupExportFailure = source.GroupExportFailure ?? 0,
                    GroupImportSuccess = source.GroupImportSuccess ?? 0,
                    GroupImportFailure = source.GroupImportFailure ?? 0,
                    OtherExportSuccess = source.OtherExportSuccess ?? 0,
                    OtherExportFailure = source.OtherExportFailure ?? 0,
                    OtherImportSuccess = source.OtherImportSuccess ?? 0,
                    OtherImportFailure = source.OtherImportFailure ?? 0,
                    DocumentExportSuccess = source.DocumentExportSuccess ?? 0,
                    DocumentExportFailure = source.DocumentExportFailure ?? 0,
                    DocumentImportSuccess = source.DocumentImportSuccess ?? 0,
                    DocumentImportFailure = source.DocumentImportFailure ?? 0,
                    DocumentFolderExportSuccess = source.DocumentFolderExportSuccess ?? 0,
                    DocumentFolderExportFailure = source.DocumentFolderExportFailure ?? 0,
                    DocumentFolderImportSuccess = source.DocumentFolderImportSuccess ?? 0,
                    DocumentFolderImportFailure = source.DocumentFolderImportFailure ?? 0,
                    LinkParserExportSuccess = source.LinkParserExportSuccess ?? 0,
                    LinkParserExportFailure = source.LinkParserExportFailure ?? 0,
                    LinkParserImportSuccess = source.LinkParserImportSuccess ?? 0,
                    LinkParserImportFailure = source.LinkParserImportFailure ?? 0,
                    NoteExportSuccess = source.NoteExportSuccess ?? 0,
                    NoteExportFailure = source.NoteExportFailure ?? 0,
                    NoteImportSuccess = source.NoteImportSuccess ?? 0,
                    NoteImportFailure = source.NoteImportFailure ?? 0,
                    TaskExportSuccess = source.TaskExportSuccess ?? 0,
                    TaskExportFailure = source.TaskExportFailure ?? 0,
                    TaskImportSuccess = source.TaskImportSuccess ?? 0,
                    TaskImportFailure = source.TaskImportFailure ?? 0,
                    GroupMemberExportSuccess = source.GroupMemberExportSuccess ?? 0,
                    GroupMemberExportFailure = source.GroupMemberExportFailure ?? 0,
                    GroupMemberImportSuccess = source.GroupMemberImportSuccess ?? 0,
                    GroupMemberImportFailure = source.GroupMemberImportFailure ?? 0
                },
                LinkParserStats = source.LinkParserStats
            };
            return dto;
        }
    }
}
