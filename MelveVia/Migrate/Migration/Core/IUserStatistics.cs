/*
 * Holds one user's migration statistics: success and failure counters for the export and import of
 * each item kind, warning counts and totals, byte sizes, start, end and duration strings, and a
 * state with status text. Every counter is a settable int, and the interface itself computes none
 * of the totals. Values can also be changed by field name through StoreIncrement and UpdateItem.
 * Load takes a user id, while Delete takes no argument.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Comparable both with the concrete UserStatistics class and with an untyped object;
/// implementations define the ordering.
/// </summary>
public interface IUserStatistics : IComparable<UserStatistics>, IComparable
{
    /// <summary>
    /// Each item kind follows one pattern of four counters: ExportFailure, ExportSuccess,
    /// ImportFailure and ImportSuccess. Site metadata lists success before failure but has the same
    /// four.
    /// </summary>
    int             CalendarExportFailure { get; set; }
    int             CalendarExportSuccess { get; set; }
    int             CalendarImportFailure { get; set; }
    int             CalendarImportSuccess { get; set; }
    int             AppointmentExportFailure { get; set; }
    int             AppointmentExportSuccess { get; set; }
    int             AppointmentImportFailure { get; set; }
    int             AppointmentImportSuccess { get; set; }
    int             ContactExportFailure { get; set; }
    int             ContactExportSuccess { get; set; }
    int             ContactImportFailure { get; set; }
    int             ContactImportSuccess { get; set; }

    /// <summary>
    /// Writing public here means the same as the default access for interface members; this is the
    /// only string among the contact members.
    /// </summary>
    public string ContactSyncToken { get; set; }

    int             DocumentExportFailure { get; set; }
    int             DocumentExportSuccess { get; set; }
    int             DocumentImportFailure { get; set; }
    int             DocumentImportSuccess { get; set; }

    int             DocumentFolderExportFailure { get; set; }
    int             DocumentFolderExportSuccess { get; set; }
    int             DocumentFolderImportFailure { get; set; }
    int             DocumentFolderImportSuccess { get; set; }

    int             LinkParserExportFailure { get; set; }
    int             LinkParserExportSuccess { get; set; }
    int             LinkParserImportFailure { get; set; }
    int             LinkParserImportSuccess { get; set; }

    int             EmailExportFailure { get; set; }
    int             EmailExportSuccess { get; set; }
    int             EmailImportFailure { get; set; }
    int             EmailImportSuccess { get; set; }
    /// <summary>
    /// The times and durations are strings, so their format is set by whoever writes them, not by a
    /// date or time type.
    /// </summary>
    string          ExportDuration { get; set; }
    string          ExportEndTime { get; set; }
    string          ExportStartTime { get; set; }
    /// <summary>
    /// ExportWarning and ImportWarning stand apart from TotalExportWarnings and
    /// TotalImportWarnings, and nothing here links them.
    /// </summary>
    int             ExportWarning { get; set; }
    int             FolderExportFailure { get; set; }
    int             FolderExportSuccess { get; set; }
    int             FolderImportFailure { get; set; }
    int             FolderImportSuccess { get; set; }
    int             GroupExportFailure { get; set; }
    int             GroupExportSuccess { get; set; }
    int             GroupImportFailure { get; set; }
    int             GroupImportSuccess { get; set; }
    int             GroupMemberExportFailure { get; set; }
    int             GroupMemberExportSuccess { get; set; }
    int             GroupMemberImportFailure { get; set; }
    int             GroupMemberImportSuccess { get; set; }
    string          ImportDuration { get; set; }
    string          ImportEndTime { get; set; }
    string          ImportStartTime { get; set; }
    int             ImportWarning { get; set; }

    int             NoteExportFailure { get; set; }
    int             NoteExportSuccess { get; set; }
    int             NoteImportFailure { get; set; }
    int             NoteImportSuccess { get; set; }

    int             OtherExportFailure { get; set; }
    int             OtherExportSuccess { get; set; }
    int             OtherImportFailure { get; set; }
    int             OtherImportSuccess { get; set; }

    int             SiteMetadataExportSuccess { get; set; }
    int             SiteMetadataExportFailure { get; set; }

    int             SiteMetadataImportSuccess { get; set; }
    int             SiteMetadataImportFailure { get; set; }
    /// <summary>
    /// Uses the same gRPC common ResultStatus type that IUserExporter.Process returns.
    /// </summary>
    ResultStatus    ResultStatus { get; set; }
    string          SlaveId { get; set; }
    /// <summary>
    /// State can be set directly, and GetCurrentState and UpdateStatus also return or take a
    /// MigrationState.
    /// </summary>
    MigrationState  State { get; set; }
    string          Status { get; set; }
    int             TaskExportFailure { get; set; }
    int             TaskExportSuccess { get; set; }
    int             TaskImportFailure { get; set; }
    int             TaskImportSuccess { get; set; }

    int             GoogleSpaceExportFailure { get; set; }
    int             GoogleSpaceExportSuccess { get; set; }
    int             GoogleSpaceImportFailure { get; set; }
    int             GoogleSpaceImportSuccess { get; set; }

    /// <summary>
    /// The totals are plain settable ints with no formula, and nothing here keeps them in step with
    /// the per-kind counters.
    /// </summary>
    int             TotalExportFailure { get; set; }
    int             TotalExportSuccess { get; set; }
    int             TotalExportWarnings { get; set; }
    int             TotalImportFailure { get; set; }
    int             TotalImportSuccess { get; set; }
    int             TotalImportWarnings { get; set; }
    string          UserId { get; set; }
    string          UserExportName { get; set; }
    int             ChatMessageImportFailure { get; set; }
    int             ChatMessageImportSuccess { get; set; }
    int             ChatMessageExportFailure { get; set; }
    int             ChatMessageExportSuccess { get; set; }
    int             ChatAttachmentImportFailure { get; set; }
    int             ChatAttachmentImportSuccess { get; set; }
    int             ChatAttachmentExportFailure { get; set; }
    int             ChatAttachmentExportSuccess { get; set; }

    /// <summary>
    /// A behaviour setting stored alongside the counters rather than a count.
    /// </summary>
    bool             MigrateItemsInParallel { get; set; }
    /// <summary>
    /// The sizes are long, unlike the int counters, and can be set outright or raised through
    /// IncrementSizeImported and IncrementSizeExported.
    /// </summary>
    long             SizeImported { get; set; }
    long             SizeExported { get; set; }

    /// <summary>
    /// Holds further link-parser figures in their own object, beside the four LinkParser counters.
    /// </summary>
    LinkParserUserStatistics LinkParserStats { get; set; }

    void    Delete();
    bool    HasExportErrors();
    bool    HasImportErrors();
    bool    HasItemResults();
    void    Load(string userId);
    /// <summary>
    /// The counter is chosen by a string, so the compiler does not catch a misspelt name. The
    /// amount is a long that defaults to 1, even though most counters are int.
    /// </summary>
    void    StoreIncrement(string field, long amount = 1);
    /// <summary>
    /// Sets a field named by a string to an object value, so neither the name nor the type is
    /// checked at compile time.
    /// </summary>
    void    UpdateItem(string field, object value);
    /// <summary>
    /// Leaving out the state passes MigrationState.InProgress.
    /// </summary>
    void    UpdateStatus(string message, MigrationState state = MigrationState.InProgress);
    MigrationState GetCurrentState();
    void IncrementSizeImported(long amount);
    void IncrementSizeExported(long amount);
}
