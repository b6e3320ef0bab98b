namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The kinds of migration report kept for a batch: for the whole batch or one item, of all
/// objects or of the failed ones only.
/// </summary>
public enum ConfigurationReportType
{
    Total,
    FailureItems,
    Individual,
    FailureItemsIndividual
}
