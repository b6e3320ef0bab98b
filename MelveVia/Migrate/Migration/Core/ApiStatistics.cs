/*
 * Holds the statistics for one migration run as a plain settable bag. It records the domain and
 * license key, the import and export platform names, mapped user statistics and a map of per-API
 * counts. Nothing is computed here, and callers fill and read every property.
 */
namespace MelveVia.Migrate.Migration.Core;

public class ApiStatistics
{
    private string _domainName;
    private string _licenseKey;
    private string _importPlatform;
    private string _exportPlatform;
    private MappedUserStatistics _mappedUserStatistics;
    /// <summary>
    /// Keyed by one string per API with a long count, and null until a caller assigns a dictionary.
    /// </summary>
    private IDictionary<string, long> _apiStats;

    public ApiStatistics()
    {
    }

    public string DomainName
    {
        get => _domainName;
        set => _domainName = value;
    }

    public string LicenseKey
    {
        get => _licenseKey;
        set => _licenseKey = value;
    }

    public string ImportPlatform
    {
        get => _importPlatform;
        set => _importPlatform = value;
    }

    public string ExportPlatform
    {
        get => _exportPlatform;
        set => _exportPlatform = value;
    }

    public MappedUserStatistics UserStatistics
    {
        get => _mappedUserStatistics;
        set => _mappedUserStatistics = value;
    }

    public IDictionary<string, long> ApiStats
    {
        get => _apiStats;
        set => _apiStats = value;
    }
}
