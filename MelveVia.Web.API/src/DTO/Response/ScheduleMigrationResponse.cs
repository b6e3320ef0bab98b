/*
 * Carries the data for scheduling the migration of one configuration in a project: item counts,
 * source and destination platforms, license status, per-content date ranges, scheduling state,
 * configuration errors, volume cap progress, coexistence summary and display flags.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.CoExistence;
using ObbeNo.Domain.License;
using ObbeNo.Domain.VolumeSizeValidator;

namespace MelveVia.Web.API.DTO.Response;

public class ScheduleMigrationResponse
{
    /// <summary>
    /// The item count appears twice, as a string here and as an int in ItemCount, and nothing here
    /// keeps them in step.
    /// </summary>
    public string CountMigrationItems { get; set; }
    public string Source { get; set; }
    public string Destination { get; set; }
    public Guid ConfigurationId { get; set; }
    public Guid ProjectId { get; set; }
    public bool MigrationInProgress { get; set; }
    public int ItemCount { get; set; }
    public LicenseStatus LicenseStatus { get; set; }
    public string LicenseMessage { get; set; }
    /// <summary>
    /// Each content type has its own from and to pair; they are not nullable, so an unset value is
    /// DateTime.MinValue.
    /// </summary>
    public DateTime EmailDateFrom { get; set; }
    public DateTime EmailDateTo { get; set; }
    public DateTime AppointmentsDateFrom { get; set; }
    public DateTime AppointmentsDateTo { get; set; }
    public DateTime DocumentsDateFrom { get; set; }
    public DateTime DocumentsDateTo { get; set; }
    public DateTime ChatMessagesDateFrom { get; set; }
    public DateTime ChatMessagesDateTo { get; set; }
    /// <summary>
    /// Each platform enum has a separate name string that defaults to empty.
    /// </summary>
    public MigrationPlatformExport PlatformExport { get; set; }
    public string PlatformExportName { get; set; } = string.Empty;
    public MigrationPlatformImport PlatformImport { get; set; }
    public string PlatformImportName { get; set; } = string.Empty;
    public string HeaderMessage { get; set; }
    public bool IsScheduled { get; set; }
    /// <summary>
    /// Nullable, unlike the date ranges above, so it can be left unset.
    /// </summary>
    public DateTime? ScheduledOn { get; set; }
    /// <summary>
    /// Starts as an empty list, so it can be iterated without a null check when no errors are
    /// assigned.
    /// </summary>
    public List<ConfigurationError> ConfigurationErrors { get; set; } = [];
    public bool ReadyForScheduling { get; set; }
    public VolumeCapProgressModel VolumeCap { get; set; }
    public bool ShowCheckUsers { get; set; }
    public OfficeCoExistenceSummary CoExistence { get; set; }
    public bool MigrateChats { get; set; }
    public string SourceDomain { get; set; }
    public string DestinationDomain { get; set; }
    public bool ShowFailedItems { get; set; }
    public bool ShowFailedUsers { get; set; }
}
