/*
 * Converts the aggregate migration statistics from the core migration model into the web API's
 * TotalMigrationStatisticsDto. Byte sizes and success and failure counters are copied as they are.
 * The four percentages arrive as text and are turned into numbers through
 * MappingUtils.PercentStringToDouble. The per-item-type counters are regrouped under a nested
 * ItemTypeStatisticsDto, with an export/import success/failure quartet for each of twelve item
 * kinds, and the link parser statistics are assigned directly. The mapper keeps no state, so Map
 * depends only on its argument.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.Mappers.Utils;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Implements IMappingService for the TotalStatistics to TotalMigrationStatisticsDto pair and
/// declares no fields, so one instance can serve any number of calls.
/// </summary>
public class TotalStatisticsToDtoMapper : IMappingService<TotalStatistics, TotalMigrationStatisticsDto>
{
    /// <summary>
    /// Builds the whole DTO in a single object initializer. A null source fails on the first
    /// property read. A percentage text that is still not a number once its percent signs are
    /// removed makes the whole call throw, so no partly filled DTO is ever returned.
    /// </summary>
    public TotalMigrationStatisticsDto Map(TotalStatistics source)
    {
        // Percentages keep the scale of their text rather than becoming fractions: "97.5%" is
        // stripped to "97.5" and parsed to 97.5. Each item kind's four counters sit side by side
        // in the nested block, so a new item kind needs its four properties added here as well as
        // on both types, or its counts will not reach the DTO.
        return new TotalMigrationStatisticsDto()
        {
            TotalSizeExportedInBytes = source.SizeExported,
            TotalSizeImportedInBytes = source.SizeImported,
            ExportSuccessPercentage =
                MappingUtils.PercentStringToDouble(source.ExportSuccessPercentage),
            ExportFailurePercentage = MappingUtils.PercentStringToDouble(source.ExportFailurePercentage),
            ImportSuccessPercentage = MappingUtils.PercentStringToDouble(source.ImportSuccessPercentage),
            ImportFailurePercentage = MappingUtils.PercentStringToDouble(source.ImportFailurePercentage),
            TotalExportSuccess = source.TotalExportSuccess,
            TotalExportFailure = source.TotalExportFailure,
            TotalImportSuccess = source.TotalImportSuccess,
            TotalImportFailure = source.TotalImportFailure,
            ItemTypeStatistics = new ItemTypeStatisticsDto
            {
                EmailExportSuccess = source.EmailExportSuccess,
                EmailExportFailure = source.EmailExportFailure,
                EmailImportSuccess = source.EmailImportSuccess,
                EmailImportFailure = source.EmailImportFailure,
                AppointmentExportSuccess = source.AppointmentExportSuccess,
                AppointmentExportFailure = source.AppointmentExportFailure,
                AppointmentImportSuccess = source.AppointmentImportSuccess,
                AppointmentImportFailure = source.AppointmentImportFailure,
                ContactExportSuccess = source.ContactExportSuccess,
                ContactExportFailure = source.ContactExportFailure,
                ContactImportSuccess = source.ContactImportSuccess,
                ContactImportFailure = source.ContactImportFailure,
                ChatMessageExportSuccess = source.ChatMessageExportSuccess,
                ChatMessageExportFailure = source.ChatMessageExportFailure,
                ChatMessageImportSuccess = source.ChatMessageImportSuccess,
                ChatMessageImportFailure = source.ChatMessageImportFailure,
                GroupExportSuccess = source.GroupExportSuccess,
                GroupExportFailure = source.GroupExportFailure,
                GroupImportSuccess = source.GroupImportSuccess,
                GroupImportFailure = source.GroupImportFailure,
                OtherExportSuccess = source.OtherExportSuccess,
                OtherExportFailure = source.OtherExportFailure,
                OtherImportSuccess = source.OtherImportSuccess,
                OtherImportFailure = source.OtherImportFailure,
                DocumentExportSuccess = source.DocumentExportSuccess,
                DocumentExportFailure = source.DocumentExportFailure,
                DocumentImportSuccess = source.DocumentImportSuccess,
                DocumentImportFailure = source.DocumentImportFailure,
                DocumentFolderExportSuccess = source.DocumentFolderExportSuccess,
                DocumentFolderExportFailure = source.DocumentFolderExportFailure,
                DocumentFolderImportSuccess = source.DocumentFolderImportSuccess,
                DocumentFolderImportFailure = source.DocumentFolderImportFailure,
                LinkParserExportSuccess = source.LinkParserExportSuccess,
                LinkParserExportFailure = source.LinkParserExportFailure,
                LinkParserImportSuccess = source.LinkParserImportSuccess,
                LinkParserImportFailure = source.LinkParserImportFailure,
                NoteExportSuccess = source.NoteExportSuccess,
                NoteExportFailure = source.NoteExportFailure,
                NoteImportSuccess = source.NoteImportSuccess,
                NoteImportFailure = source.NoteImportFailure,
                TaskExportSuccess = source.TaskExportSuccess,
                TaskExportFailure = source.TaskExportFailure,
                TaskImportSuccess = source.TaskImportSuccess,
                TaskImportFailure = source.TaskImportFailure,
                GroupMemberExportSuccess = source.GroupMemberExportSuccess,
                GroupMemberExportFailure = source.GroupMemberExportFailure,
                GroupMemberImportSuccess = source.GroupMemberImportSuccess,
                GroupMemberImportFailure = source.GroupMemberImportFailure
            },
            LinkParserStats =  source.LinkParserStats
        };
    }
}
