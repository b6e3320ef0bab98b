/*
 * Records whether a policy comparison ran, or which side had no data.
 */
namespace MelveVia.Migrate.Migration.Google.DriveReadiness;

public enum PolicyComparisonOutcome
{
    Compared = 0,
    NoSourceData = 1,
    NoDestinationData = 2,
    NoData = 3
}
