/*
 * Describes one source record whose sharing value exceeds the destination floor.
 */
namespace MelveVia.Migrate.Migration.Google.DriveReadiness;

public record DriveSharingMismatch(
    string SourceOrgUnit,
    string SourceLicenseCondition,
    string Dimension,
    string SourceValue,
    string DestinationFloorValue);
