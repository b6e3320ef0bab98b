namespace ObbeNo.DataAccess.Models.DomainStatistics;

/// <summary>
/// A domain's average migration rates: objects and bytes per second of migration time.
/// </summary>
public class DomainPerformanceStatistics
{
    public double AverageItemsSec { get; set; }

    public double AverageBytesSec { get; set; }
}
