/*
 * Carries a comparison outcome plus any mismatches found between source and destination.
 */
namespace MelveVia.Migrate.Migration.Google.DriveReadiness;

public record DriveSharingComparisonResult(
    PolicyComparisonOutcome Outcome,
    IReadOnlyList<DriveSharingMismatch> Mismatches);
