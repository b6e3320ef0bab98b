/*
 * Holds the per-type counters shared by an archived run's total row and its per-item rows, and
 * adds them up. Every counter is nullable, so a type the run never touched can stay null rather
 * than zero. Each of the four Calculate methods adds the same twelve item types for one direction
 * and outcome, reading null as zero. SizeExported and SizeImported are kept apart and enter no
 * total.
 */
namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The counters of an archived run's statistics, per item type: exported and imported, with
/// and without success.
/// </summary>
public abstract class StatisticArchiveEntryBase
{
    /// <summary>
    /// The archived run these counters belong to; subclasses add their own fields to it.
    /// </summary>
    public int ArchiveId { get; set; }

    public long? SizeExported { get; set; }

    public long? SizeImported { get; set; }

    /// <summary>
    /// Each item type has four counters, export and import, each with success and failure; a new
    /// type needs all four here and a term in each Calculate method.
    /// </summary>
    public int? EmailExportSuccess { get; set; }

    public int? EmailExportFailure { get; set; }

    public int? EmailImportSuccess { get; set; }

    public int? EmailImportFailure { get; set; }

    public int? AppointmentExportSuccess { get; set; }

    public int? AppointmentExportFailure { get; set; }

    public int? AppointmentImportSuccess { get; set; }

    public int? AppointmentImportFailure { get; set; }

    public int? ContactExportSuccess { get; set; }

    public int? ContactExportFailure { get; set; }

    public int? ContactImportSuccess { get; set; }

    public int? ContactImportFailure { get; set; }

    public int? ChatMessageExportSuccess { get; set; }

    public int? ChatMessageExportFailure { get; set; }

    public int? ChatMessageImportSuccess { get; set; }

    public int? ChatMessageImportFailure { get; set; }

    public int? GroupExportSuccess { get; set; }

    public int? GroupExportFailure { get; set; }

    public int? GroupImportSuccess { get; set; }

    public int? GroupImportFailure { get; set; }

    public int? GroupMemberExportSuccess { get; set; }

    public int? GroupMemberExportFailure { get; set; }

    public int? GroupMemberImportSuccess { get; set; }

    public int? GroupMemberImportFailure { get; set; }

    public int? DocumentExportSuccess { get; set; }

    public int? DocumentExportFailure { get; set; }

    public int? DocumentImportSuccess { get; set; }

    public int? DocumentImportFailure { get; set; }

    public int? DocumentFolderExportSuccess { get; set; }

    public int? DocumentFolderExportFailure { get; set; }

    public int? DocumentFolderImportSuccess { get; set; }

    public int? DocumentFolderImportFailure { get; set; }

    public int? NoteExportSuccess { get; set; }

    public int? NoteExportFailure { get; set; }

    public int? NoteImportSuccess { get; set; }

    public int? NoteImportFailure { get; set; }

    public int? TaskExportSuccess { get; set; }

    public int? TaskExportFailure { get; set; }

    public int? TaskImportSuccess { get; set; }

    public int? TaskImportFailure { get; set; }

    public int? OtherExportSuccess { get; set; }

    public int? OtherExportFailure { get; set; }

    public int? OtherImportSuccess { get; set; }

    public int? OtherImportFailure { get; set; }

    /// <summary>
    /// LinkParser counts are added into the totals like the item types above.
    /// </summary>
    public int? LinkParserExportSuccess { get; set; }

    public int? LinkParserExportFailure { get; set; }

    public int? LinkParserImportSuccess { get; set; }

    public int? LinkParserImportFailure { get; set; }

    /// <summary>
    /// Sums the twelve export-success counters with null as zero; for example Email 5, Document 3
    /// and all others null give 8, and all null gives 0. The sum is an int, as each counter is.
    /// </summary>
    public int CalculateTotalExportSuccess() =>
        (EmailExportSuccess ?? 0) + (AppointmentExportSuccess ?? 0) + (ContactExportSuccess ?? 0) + (ChatMessageExportSuccess ?? 0)
        + (GroupExportSuccess ?? 0) + (GroupMemberExportSuccess ?? 0) + (DocumentExportSuccess ?? 0) + (DocumentFolderExportSuccess ?? 0)
        + (NoteExportSuccess ?? 0) + (TaskExportSuccess ?? 0) + (OtherExportSuccess ?? 0) + (LinkParserExportSuccess ?? 0);

    /// <summary>
    /// Same twelve types and null rule as the export-success total, over the export-failure
    /// counters.
    /// </summary>
    public int CalculateTotalExportFailure() =>
        (EmailExportFailure ?? 0) + (AppointmentExportFailure ?? 0) + (ContactExportFailure ?? 0) + (ChatMessageExportFailure ?? 0)
        + (GroupExportFailure ?? 0) + (GroupMemberExportFailure ?? 0) + (DocumentExportFailure ?? 0) + (DocumentFolderExportFailure ?? 0)
        + (NoteExportFailure ?? 0) + (TaskExportFailure ?? 0) + (OtherExportFailure ?? 0) + (LinkParserExportFailure ?? 0);

    /// <summary>
    /// Import-success counterpart, with the same types and null-as-zero rule.
    /// </summary>
    public int CalculateTotalImportSuccess() =>
        (EmailImportSuccess ?? 0) + (AppointmentImportSuccess ?? 0) + (ContactImportSuccess ?? 0) + (ChatMessageImportSuccess ?? 0)
        + (GroupImportSuccess ?? 0) + (GroupMemberImportSuccess ?? 0) + (DocumentImportSuccess ?? 0) + (DocumentFolderImportSuccess ?? 0)
        + (NoteImportSuccess ?? 0) + (TaskImportSuccess ?? 0) + (OtherImportSuccess ?? 0) + (LinkParserImportSuccess ?? 0);

    /// <summary>
    /// Import-failure counterpart; together the four totals cover every counter except the two
    /// sizes.
    /// </summary>
    public int CalculateTotalImportFailure() =>
        (EmailImportFailure ?? 0) + (AppointmentImportFailure ?? 0) + (ContactImportFailure ?? 0) + (ChatMessageImportFailure ?? 0)
        + (GroupImportFailure ?? 0) + (GroupMemberImportFailure ?? 0) + (DocumentImportFailure ?? 0) + (DocumentFolderImportFailure ?? 0)
        + (NoteImportFailure ?? 0) + (TaskImportFailure ?? 0) + (OtherImportFailure ?? 0) + (LinkParserImportFailure ?? 0);
}
