/*
 * Parses version strings, keeps only major (x.0) or minor versions, caps how many are kept and
 * renumbers them as consecutive major labels. FilterVersions does the parsing, deduplication,
 * filtering and capping, and the AsStrings, Major and Minor methods are thin wrappers over it.
 * FilterMajorVersionsWithLabels builds its label map from the descending string form. The cap is
 * the enum's underlying integer, so a zero value yields an empty result.
 */
namespace MelveVia.Migrate.Common;

public class FileVersionUtil
{
    #region Members

    public const int MAX_VERSIONS = int.MaxValue;

    #endregion

    #region Public Methods

    public static List<Version> FilterVersions(List<string>? fileVersions, DocumentVersions takeTop, bool isMajor = true, bool descending = false)
    {
        if (fileVersions == null || !fileVersions.Any())
        {
            return new List<Version>();
        }

        // A limit of zero returns an empty list before any string is parsed.
        int versioLimit = DocumentVersionsEnumToInt(takeTop);
        if (versioLimit == 0)
        {
            return new List<Version>();
        }

        var versions = new List<Version>();
        foreach (var v in fileVersions)
        {
            // Version's constructor throws on strings without at least a major and minor part,
            // such as "3", and the Contains check drops repeats such as two "2.0" entries.
            var vr = new Version(v);
            if (!versions.Contains(vr))
            {
                versions.Add(vr);
            }
        }

        var sortedVersions = versions.OrderByDescending(i => i).ToList();

        if (!sortedVersions.Any())
        {
            return new List<Version>();
        }

        // The major filter keeps x.0 where x is not zero, so 2.0 is kept but 0.0 and 2.1 are not;
        // the minor filter keeps any version whose minor part is non-zero.
        var filteredVersions = isMajor ? sortedVersions.Where(i => i is {Major: not 0, Minor: 0}).ToList() :
            sortedVersions.Where(i => i is {Minor: not 0}).ToList();

        // The cap applies after ordering. For 1.0, 2.0 and 3.0 with a limit of 2, descending order
        // gives 3.0, 2.0, while ascending order gives the oldest two, 1.0, 2.0.
        return descending ? filteredVersions.OrderByDescending(i => i).Take(versioLimit).ToList() :
            filteredVersions.OrderBy(i => i).Take(versioLimit).ToList();
    }

    public static List<string> FilterVersionsAsStrings(List<string>? fileVersions, DocumentVersions takeTop,
        bool isMajor = true, bool descending = false)
    {
        var results = FilterVersions(fileVersions, takeTop, isMajor, descending);

        if (results == null || !results.Any())
        {
            return new List<string>();
        }

        return results.Select(i => i.ToString()).ToList();
    }

    public static List<Version> FilterMajorVersions(List<string>? fileVersions, DocumentVersions takeTop, bool descending = false)
    {
        return FilterVersions(fileVersions, takeTop, descending: descending);
    }

    public static (string newVersion, Dictionary<string, string> convertedVersions) FilterMajorVersionsWithLabels(
        List<string>? fileVersions, DocumentVersions takeTop, string currentVersion)
    {
        // Parsed first, so an unparseable currentVersion throws even when no file versions
        // qualify.
        bool isMinorVersion = new Version(currentVersion).Minor > 0;

        // convert the google versions into ours
        var sortedFileVersions = FilterVersionsAsStrings(fileVersions, takeTop, descending: true);
        if (!sortedFileVersions.Any())
        {
            return ("1.0", new Dictionary<string, string>());
        }

        var currentMajorVersion = 0;
        var convertVersions = new Dictionary<string, string>();
        // Walks the descending list from its end, so the oldest kept version becomes 1.0. For
        // example, 3.0, 2.0 maps 2.0 to 1.0 and 3.0 to 2.0.
        for (int i = sortedFileVersions.Count - 1; i >= 0; i--)
        {
            string gversion = sortedFileVersions[i];
            currentMajorVersion++;
            string ourVersion = currentMajorVersion + ".0";
            convertVersions.Add(gversion, ourVersion);
        }

        // Continuing that example with two kept versions: a current 3.1 is mapped to 3.0 and 3.0
        // is returned. A current 4.0 with a limit of 2 is returned as 3.0 because the count
        // reached the limit; below the limit it is returned unchanged.
        if (isMinorVersion)
        {
            // upversion and convert the remainder
            currentMajorVersion++;
            // get the new version
            string newFileVersion = currentMajorVersion + ".0";
            // Add the conversion to the convert list
            convertVersions.Add(currentVersion, newFileVersion);
            // reset the version
            currentVersion = newFileVersion;
        }
        else
        {
            // Get the limit
            int limit = DocumentVersionsEnumToInt(takeTop);

            // Check if you should inverse
            if (currentMajorVersion >= limit)
            {
                currentMajorVersion++;
                // inverse the version
                currentVersion = currentMajorVersion + ".0";
            }
        }

        return (currentVersion, convertVersions);
    }

    public static List<string> FilterMajorVersionsAsStrings(List<string>? fileVersions, DocumentVersions takeTop, bool descending = false)
    {
        return FilterVersionsAsStrings(fileVersions, takeTop, descending: descending);
    }

    public static List<Version> FilterMinorVersions(List<string>? fileVersions, DocumentVersions takeTop, bool descending = false)
    {
        return FilterVersions(fileVersions, takeTop, false, descending);
    }

    public static List<string> FilterMinorVersionsAsStrings(List<string>? fileVersions, DocumentVersions takeTop, bool descending = false)
    {
        return FilterVersionsAsStrings(fileVersions, takeTop, false, descending);
    }

    /// <summary>
    ///     Convert Google versions to the format used by melveVia  organized to be like carfax, 1.0, 2.0,
    /// </summary>
    /// <param name="googleFileVersions">Google file versions</param>
    /// <param name="takeTop">Document version limit</param>
    /// <returns>Dictionary of the google version to the melveVia version</returns>
    public static IEnumerable<KeyValuePair<string, string>> ConvertGoogleVersions(List<string> googleFileVersions, DocumentVersions takeTop)
    {
        ThrowIf.Argument.IsNull(googleFileVersions, "googleFileVersions");

        var conversions = new Dictionary<string, string>();
        // A single version produces an empty map; an empty list falls through and also ends with
        // an empty map.
        if (googleFileVersions.Count == 1)
        {
            return conversions;
        }

        var modifiedGoogleFileVersions =
            googleFileVersions.Take(DocumentVersionsEnumToInt(takeTop)).ToList();

        // Numbers count down from the kept count, so a, b, c become 3.0, 2.0, 1.0. The indexer
        // overwrites a repeated key with its later, lower number.
        int currentMajorVersion = modifiedGoogleFileVersions.Count;
        foreach (string gfv in modifiedGoogleFileVersions)
        {
            conversions[gfv] = $"{currentMajorVersion}.0";
            currentMajorVersion--;
        }

        return conversions;
    }

    #endregion

    #region Private Methods

    /// <summary>
    ///     Converts the enum to its int value
    /// </summary>
    /// <param name="val">DocumentVersions enum</param>
    /// <returns>int for enum</returns>
    public static int DocumentVersionsEnumToInt(DocumentVersions val)
    {
        // Returns the enum's underlying value, which the methods above use directly as their item
        // limit.
        return (int) val;
    }

    #endregion
}
