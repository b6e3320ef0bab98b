namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// The platform connections of a scan process; the scan process registers it and calls none of its
/// members yet.
/// </summary>
public interface IPlatformConnectionProvider
{
}
