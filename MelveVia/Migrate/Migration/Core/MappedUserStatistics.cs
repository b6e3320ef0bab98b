/*
 * Holds one user's migration figures as a plain record of settable properties, with no logic of
 * its own. For each item kind it keeps a success counter and a failure counter for export and for
 * import. It also keeps overall totals and warnings, the start, end and duration text of each
 * phase, and status values. Nothing here computes or checks a value, so each figure is whatever a
 * caller last assigned. Int counters start at zero and strings start at null until they are set.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core
{
    public class MappedUserStatistics
    {
        /// <summary>
        /// Every item kind below follows this same pattern of four counters: export failure, export
        /// success, import failure and import success.
        /// </summary>
        public int AppointmentExportFailure { get; set; }

        public int AppointmentExportSuccess { get; set; }

        public int AppointmentImportFailure { get; set; }

        public int AppointmentImportSuccess { get; set; }

        public int ContactExportFailure { get; set; }

        public int ContactExportSuccess { get; set; }

        public int ContactImportFailure { get; set; }

        public int ContactImportSuccess { get; set; }

        public int DocumentExportFailure { get; set; }

        public int DocumentExportSuccess { get; set; }

        public int DocumentImportFailure { get; set; }

        public int DocumentImportSuccess { get; set; }

        public int DocumentFolderExportFailure { get; set; }

        public int DocumentFolderExportSuccess { get; set; }

        public int DocumentFolderImportFailure { get; set; }

        public int DocumentFolderImportSuccess { get; set; }

        public int LinkParserExportFailure { get; set; }

        public int LinkParserExportSuccess { get; set; }

        public int LinkParserImportFailure { get; set; }

        public int LinkParserImportSuccess { get; set; }

        public int EmailExportFailure { get; set; }

        public int EmailExportSuccess { get; set; }

        public int EmailImportFailure { get; set; }

        public int EmailImportSuccess { get; set; }

        /// <summary>
        /// Times and durations are stored as strings, and no format is imposed here, so reading
        /// them back depends on how the writer formatted them.
        /// </summary>
        public string ExportDuration { get; set; }

        public string ExportEndTime { get; set; }

        public string ExportStartTime { get; set; }

        /// <summary>
        /// ExportWarning and TotalExportWarnings are independent fields, and nothing here links
        /// them. The same holds for ImportWarning and TotalImportWarnings.
        /// </summary>
        public int ExportWarning { get; set; }

        public int FolderExportFailure { get; set; }

        public int FolderExportSuccess { get; set; }

        public int FolderImportFailure { get; set; }

        public int FolderImportSuccess { get; set; }

        public int GroupExportFailure { get; set; }

        public int GroupExportSuccess { get; set; }

        public int GroupImportFailure { get; set; }

        public int GroupImportSuccess { get; set; }

        public int GroupMemberExportFailure { get; set; }

        public int GroupMemberExportSuccess { get; set; }

        public int GroupMemberImportFailure { get; set; }

        public int GroupMemberImportSuccess { get; set; }

        public string ImportDuration { get; set; }

        public string ImportEndTime { get; set; }

        public string ImportStartTime { get; set; }

        public int ImportWarning { get; set; }

        public int NoteExportFailure { get; set; }

        public int NoteExportSuccess { get; set; }

        public int NoteImportFailure { get; set; }

        public int NoteImportSuccess { get; set; }

        public int OtherExportFailure { get; set; }

        public int OtherExportSuccess { get; set; }

        public int OtherImportFailure { get; set; }

        public int OtherImportSuccess { get; set; }

        public int SiteMetadataExportSuccess { get; set; }

        public int SiteMetadataExportFailure { get; set; }

        public int SiteMetadataImportSuccess { get; set; }

        public int SiteMetadataImportFailure { get; set; }

        /// <summary>
        /// ResultStatus, State and Status are three separate fields with no consistency enforced
        /// between them, so code that updates one must keep the others in step itself.
        /// </summary>
        public ResultStatus ResultStatus { get; set; }

        public string SlaveId { get; set; }

        public MigrationState State { get; set; }

        public string Status { get; set; }

        public int TaskExportFailure { get; set; }

        public int TaskExportSuccess { get; set; }

        public int TaskImportFailure { get; set; }

        public int TaskImportSuccess { get; set; }

        /// <summary>
        /// Totals are stored values, not sums of the per-kind counters above, so they are correct
        /// only if the code that fills this object adds to them as it goes.
        /// </summary>
        public int TotalExportFailure { get; set; }

        public int TotalExportSuccess { get; set; }

        public int TotalExportWarnings { get; set; }

        public int TotalImportFailure { get; set; }

        public int TotalImportSuccess { get; set; }

        public int TotalImportWarnings { get; set; }

        public string UserId { get; set; }

        public string UserExportName { get; set; }

        public int ChatMessageImportFailure { get; set; }

        public int ChatMessageImportSuccess { get; set; }

        public int ChatMessageExportFailure { get; set; }

        public int ChatMessageExportSuccess { get; set; }

        public int ChatAttachmentImportFailure { get; set; }

        public int ChatAttachmentImportSuccess { get; set; }

        public int ChatAttachmentExportFailure { get; set; }

        public int ChatAttachmentExportSuccess { get; set; }
    }
}
