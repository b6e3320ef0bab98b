namespace MelveVia.Migrate.Migration.Google.DriveReadiness;

/// <summary>
/// How reading one side's Drive sharing policies ended.
/// </summary>
public enum PolicyFetchState
{
    Data = 0,
    NoData = 1,
    InvalidData = 2,
    PermanentFailure = 3
}
