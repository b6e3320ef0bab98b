/*
 * One row of a report settings table: label, formatted value, sort position.
 */
namespace MelveVia.Migrate.Migration.Report;

public class ReportingLayoutEntity
{
    public string? DisplayName { get; set; }
    public string? Value { get; set; }
    public float Order { get; set; }
}
