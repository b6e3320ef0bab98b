namespace ObbeNo.DataAccess.Models.DomainStatistics;

/// <summary>
/// A domain's migration rates on one day: objects and bytes per second of migration time.
/// </summary>
public class AggregatedPerformanceStatistics
{
    public DateTime StatDate { get; set; }

    public decimal Count { get; set; }

    public decimal Size { get; set; }
}
