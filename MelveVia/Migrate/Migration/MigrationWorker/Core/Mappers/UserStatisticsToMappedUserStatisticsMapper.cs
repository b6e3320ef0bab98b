/*
 * Produces a MappedUserStatistics from a UserStatistics. The per-item-type counters, the export
 * and import timing and warning values, the totals, the status fields and SlaveId are all copied
 * unchanged. UserExportName and UserId are the only two values that are transformed: each is
 * passed through StringUtil.MD5 with false as its second argument. The class has no fields, so one
 * instance can map any number of statistics objects, and it calls no other mapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    /// <summary>
    /// Fifteen item types each bring four counters: appointments, contacts, documents, document
    /// folders, link parser, email, folders, groups, group members, notes, other, site metadata,
    /// tasks, chat messages and chat attachments. The four counters are export and import, each
    /// split into success and failure, and the mapper keeps that shape unchanged.
    /// </summary>
    public class UserStatisticsToMappedUserStatisticsMapper : IMappingService<UserStatistics, MappedUserStatistics>
    {
        /// <summary>
        /// The totals, including TotalExportWarnings and TotalImportWarnings, are copied as they
        /// stand rather than summed from the per-type counters. Any mismatch between totals and
        /// per-type values in the source therefore carries through. ExportDuration and
        /// ImportDuration are likewise copied apart from their start and end times and are not
        /// recomputed from them.
        /// </summary>
        public MappedUserStatistics Map(UserStatistics source)
        {
            // A property of MappedUserStatistics not named in this initializer keeps its default
            // value. A counter added to UserStatistics therefore appears in the mapped result only
            // once it gets a line here. A null source throws NullReferenceException on the first
            // property read, and what happens with a null UserExportName or UserId depends on
            // StringUtil.MD5.
            return new MappedUserStatistics
            {
                AppointmentExportFailure = source.AppointmentExportFailure,
                AppointmentExportSuccess = source.AppointmentExportSuccess,
                AppointmentImportFailure = source.AppointmentImportFailure,
                AppointmentImportSuccess = source.AppointmentImportSuccess,
                ContactExportFailure = source.ContactExportFailure,
                ContactExportSuccess = source.ContactExportSuccess,
                ContactImportFailure = source.ContactImportFailure,
                ContactImportSuccess = source.ContactImportSuccess,
                DocumentExportFailure = source.DocumentExportFailure,
                DocumentExportSuccess = source.DocumentExportSuccess,
                DocumentImportFailure = source.DocumentImportFailure,
                DocumentImportSuccess = source.DocumentImportSuccess,
                DocumentFolderExportFailure = source.DocumentFolderExportFailure,
                DocumentFolderExportSuccess = source.DocumentFolderExportSuccess,
                DocumentFolderImportFailure = source.DocumentFolderImportFailure,
                DocumentFolderImportSuccess = source.DocumentFolderImportSuccess,
                LinkParserExportFailure = source.LinkParserExportFailure,
                LinkParserExportSuccess = source.LinkParserExportSuccess,
                LinkParserImportFailure = source.LinkParserImportFailure,
                LinkParserImportSuccess = source.LinkParserImportSuccess,
                EmailExportFailure = source.EmailExportFailure,
                EmailExportSuccess = source.EmailExportSuccess,
                EmailImportFailure = source.EmailImportFailure,
                EmailImportSuccess = source.EmailImportSuccess,
                ExportDuration = source.ExportDuration,
                ExportEndTime = source.ExportEndTime,
                ExportStartTime = source.ExportStartTime,
                ExportWarning = source.ExportWarning,
                FolderExportFailure = source.FolderExportFailure,
                FolderExportSuccess = source.FolderExportSuccess,
                FolderImportFailure = source.FolderImportFailure,
                FolderImportSuccess = source.FolderImportSuccess,
                GroupExportFailure = source.GroupExportFailure,
                GroupExportSuccess = source.GroupExportSuccess,
                GroupImportFailure = source.GroupImportFailure,
                GroupImportSuccess = source.GroupImportSuccess,
                GroupMemberExportFailure = source.GroupMemberExportFailure,
                GroupMemberExportSuccess = source.GroupMemberExportSuccess,
                GroupMemberImportFailure = source.GroupMemberImportFailure,
                GroupMemberImportSuccess = source.GroupMemberImportSuccess,
                ImportDuration = source.ImportDuration,
                ImportEndTime = source.ImportEndTime,
                ImportStartTime = source.ImportStartTime,
                ImportWarning = source.ImportWarning,
                NoteExportFailure = source.NoteExportFailure,
                NoteExportSuccess = source.NoteExportSuccess,
                NoteImportFailure = source.NoteImportFailure,
                NoteImportSuccess = source.NoteImportSuccess,
                OtherExportFailure = source.OtherExportFailure,
                OtherExportSuccess = source.OtherExportSuccess,
                OtherImportFailure = source.OtherImportFailure,
                OtherImportSuccess = source.OtherImportSuccess,
                SiteMetadataExportSuccess = source.SiteMetadataExportSuccess,
                SiteMetadataExportFailure = source.SiteMetadataExportFailure,
                SiteMetadataImportSuccess = source.SiteMetadataImportSuccess,
                SiteMetadataImportFailure = source.SiteMetadataImportFailure,
                ResultStatus = source.ResultStatus,
                SlaveId = source.SlaveId,
                State = source.State,
                Status = source.Status,
                TaskExportFailure = source.TaskExportFailure,
                TaskExportSuccess = source.TaskExportSuccess,
                TaskImportFailure = source.TaskImportFailure,
                TaskImportSuccess = source.TaskImportSuccess,
                TotalExportFailure = source.TotalExportFailure,
                TotalExportSuccess = source.TotalExportSuccess,
                TotalExportWarnings = source.TotalExportWarnings,
                TotalImportFailure = source.TotalImportFailure,
                TotalImportSuccess = source.TotalImportSuccess,
                TotalImportWarnings = source.TotalImportWarnings,
                ChatMessageImportFailure = source.ChatMessageImportFailure,
                ChatMessageImportSuccess = source.ChatMessageImportSuccess,
                ChatMessageExportFailure = source.ChatMessageExportFailure,
                ChatMessageExportSuccess = source.ChatMessageExportSuccess,
                ChatAttachmentImportFailure = source.ChatAttachmentImportFailure,
                ChatAttachmentImportSuccess = source.ChatAttachmentImportSuccess,
                ChatAttachmentExportFailure = source.ChatAttachmentExportFailure,
                ChatAttachmentExportSuccess = source.ChatAttachmentExportSuccess,

                UserExportName = StringUtil.MD5(source.UserExportName, false),
                UserId = StringUtil.MD5(source.UserId, false)
            };
        }
    }
}
