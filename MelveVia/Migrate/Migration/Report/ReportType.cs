namespace MelveVia.Migrate.Migration.Report;

/// <summary>
/// Full is declared first, so it has value zero and is what an unset ReportType field or
/// default(ReportType) yields; reordering members changes that default.
/// </summary>
public enum ReportType
{
    /// <summary>
    /// Full report (default), includes all entity types and columns
    /// </summary>
    Full,

    /// <summary>
    /// Report in which each column is presented as a total, not individually per entity type
    /// </summary>
    Total,

    /// <summary>
    /// Only one entity type is reported and one row for each entity of that type
    /// </summary>
    SingleIndividual,

    /// <summary>
    /// One or more entities may be specified, one report row for each. All columns of each such entity are reported
    /// </summary>
    MultiIndividual,

    /// <summary>
    /// Only the job report, with no per-user reports
    /// </summary>
    OverallOnly,

    /// <summary>
    /// A trial run's report: the job report links each user's own report
    /// </summary>
    DryRun,
}
