namespace ObbeNo.Domain.PortalStatistics;

public interface IPortalStatisticsFetcher
{
    /// <summary>
    /// The portal's statistics of a licence key's domain; throws when they cannot be had.
    /// </summary>
    PortalStatistics GetPortalStatistics(string? licenseKey);
}
