/*
 * One org unit's sharing settings for a license condition, compared by rank.
 */
namespace MelveVia.Migrate.Migration.Google.DriveReadiness;

public record DriveSharingPolicyRecord(
    string OrgUnit,
    string LicenseCondition,
    string? ExternalSharingMode,
    bool AllowPublishingFiles,
    bool AllowNonGoogleInvites);
