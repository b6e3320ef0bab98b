/*
 * Holds a count and a total size for unique files, built from a dictionary by
 * EnvironmentStatisticsHelper.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Models;

public class UniqueFilesStatisticsModel
{
    public UniqueFilesStatisticsModel() { }

    private long count;
    private long size;

    public long Count
    {
        get => count;
        set => count = value;
    }

    public long Size
    {
        get => size;
        set => size = value;
    }

    /// <summary>
    /// Same delegation as the other statistics models; the helper alone decides how dictionary
    /// entries become Count and Size.
    /// </summary>
    public static UniqueFilesStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
    {
        return EnvironmentStatisticsHelper.BuildFromDictionary<UniqueFilesStatisticsModel>(values);
    }
}
