/*
 * Holds email totals, a count and a size in bytes, built from a dictionary of statistics values.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Models;

public class EmailStatisticsModel
{
    public EmailStatisticsModel() { }

    private long totalEmails;
    private long totalSizeBytes;

    public long TotalEmails
    {
        get => totalEmails;
        set => totalEmails = value;
    }

    public long TotalSizeBytes
    {
        get => totalSizeBytes;
        set => totalSizeBytes = value;
    }

    /// <summary>
    /// Building is handed entirely to the generic EnvironmentStatisticsHelper.BuildFromDictionary,
    /// which decides how keys map onto these properties.
    /// </summary>
    public static EmailStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
    {
        return EnvironmentStatisticsHelper.BuildFromDictionary<EmailStatisticsModel>(values);
    }
}
