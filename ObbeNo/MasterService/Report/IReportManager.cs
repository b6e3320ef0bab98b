namespace ObbeNo.MasterService.Report;

/// <summary>
/// A batch's migration reports, made on request; each runs on after the call returns and its end
/// is published to the web API.
/// </summary>
public interface IReportManager
{
    /// <param name="migrationItemId">The item's report; empty for the batch's.</param>
    void GenerateReport(Guid configurationId, string migrationItemId);

    /// <param name="migrationItemId">The item's failed items; empty for every item's.</param>
    void GenerateFailureItemsReport(Guid configurationId, string migrationItemId);
}
