/*
 * Holds one user's row of a project-level migration report as a mutable record. It carries the
 * batch, project and configuration names, the platforms, and imported and exported sizes. For each
 * item category it keeps four counters: export and import, each split into success and failure. It
 * also holds totals, warnings, timing strings, status fields and a nested link-parser statistics
 * object. Nothing here computes or checks any value; callers fill and read the properties
 * directly, and GetCurrentState exposes State.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class ProjectLevelReportEntry : IUserStatistics, IComparable<UserStatistics>, IComparable
    {
        /// <summary>
        /// After construction every counter and size is zero, every string is null, and the enum
        /// fields hold their default values. LinkParserStats is the one property given an object by
        /// its initializer.
        /// </summary>
        public ProjectLevelReportEntry() { }
        public long Batch { get; set; }
        public string ProjectName { get; set; }
        public string ConfigurationName { get; set; }
        /// <summary>
        /// Dates and times are kept as strings and never parsed here, so their format is whatever
        /// the code that fills the entry writes.
        /// </summary>
        public string MigrationStartDate { get; set; }
        public string MigrationEndDate { get; set; }
        public string SourcePlatform { get; set; }
        public string DestinationPlatform { get; set; }
        /// <summary>
        /// Sizes are long rather than int, so values beyond the int range fit.
        /// </summary>
        public long SizeImported { get; set; }
        /// <summary>
        /// The category counters are plain ints with no bounds or overflow checks. Nothing keeps
        /// them non-negative or matched to each other.
        /// </summary>
        public int CalendarExportFailure { get; set; }
        public int CalendarExportSuccess { get; set; }
        public int CalendarImportFailure { get; set; }
        public int CalendarImportSuccess { get; set; }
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
        /// <summary>
        /// These four counters are separate from LinkParserStats below, and neither is updated from
        /// the other.
        /// </summary>
        public int LinkParserExportFailure { get; set; }
        public int LinkParserExportSuccess { get; set; }
        public int LinkParserImportFailure { get; set; }
        public int LinkParserImportSuccess { get; set; }
        public int EmailExportFailure { get; set; }
        public int EmailExportSuccess { get; set; }
        public int EmailImportFailure { get; set; }
        public int EmailImportSuccess { get; set; }
        public string ExportDuration { get; set; }
        public string ExportEndTime { get; set; }
        public string ExportStartTime { get; set; }
        /// <summary>
        /// ExportWarning and TotalExportWarnings are independent properties, and setting one leaves
        /// the other unchanged. The same holds for ImportWarning and TotalImportWarnings.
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
        /// <summary>
        /// ResultStatus, State and Status are three independent fields, and assigning one does not
        /// change the others.
        /// </summary>
        public ResultStatus ResultStatus { get; set; }
        public string SlaveId { get; set; }
        public MigrationState State { get; set; }
        public string Status { get; set; }
        public int TaskExportFailure { get; set; }
        public int TaskExportSuccess { get; set; }
        public int TaskImportFailure { get; set; }
        public int TaskImportSuccess { get; set; }
        public int GoogleSpaceExportFailure { get; set; }
        public int GoogleSpaceExportSuccess { get; set; }
        public int GoogleSpaceImportFailure { get; set; }
        public int GoogleSpaceImportSuccess { get; set; }
        /// <summary>
        /// Totals are stored, not derived. For example, setting EmailExportSuccess to 3 and
        /// NoteExportSuccess to 2 leaves TotalExportSuccess at its previous value rather than 5, so
        /// whoever fills the entry must set totals explicitly.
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
        public int SiteMetadataImportSuccess { get; set; }
        public int SiteMetadataImportFailure { get; set; }
        public int SiteMetadataExportSuccess { get; set; }
        public int SiteMetadataExportFailure { get; set; }
        public string ContactSyncToken { get; set; }
        /// <summary>
        /// This flag is only stored, and nothing in this class acts on it.
        /// </summary>
        public bool MigrateItemsInParallel { get; set; }
        public long SizeExported { get; set; }
        /// <summary>
        /// The initializer makes this non-null for a fresh entry, but the public setter can still
        /// replace it with null.
        /// </summary>
        public LinkParserUserStatistics LinkParserStats { get; set; } = new LinkParserUserStatistics();

        /// <summary>
        /// Returns State as it stands, with no side effects; it reads the same value as the State
        /// property.
        /// </summary>
        public MigrationState GetCurrentState() { return State; }
    }
}
