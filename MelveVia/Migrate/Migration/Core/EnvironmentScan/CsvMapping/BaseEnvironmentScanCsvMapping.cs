namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

/// <summary>
/// Values shared by the scan's CSV reports.
/// </summary>
public static class BaseEnvironmentScanCsvMapping
{
    public const string CSV_EXT = ".csv";
}
