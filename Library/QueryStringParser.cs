/// <summary>
/// Parses a query string into a NameValueCollection. Null or empty input gives an empty collection;
/// otherwise the text up to the first '?' is dropped when a resource-string marker is present. The
/// rest is split into pairs by one resource-string pattern, and each pair into name and value by
/// another.
/// </summary>
internal static class QueryStringParser
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(ResourceStrings.GetString(1346603610));

    private static System.Collections.Specialized.NameValueCollection ParseQueryString(
        string query)
    {
        if (string.IsNullOrEmpty(query))
        {
            return 
                new System.Collections.Specialized.NameValueCollection(0);
        }
        System.Collections.Specialized.NameValueCollection values = 
            new System.Collections.Specialized.NameValueCollection();
        if (query.Contains(ResourceStrings.GetString(1346603713)))
        {
            // With no '?', IndexOf gives -1, so the whole string is kept.
            query = query.Substring(query.IndexOf('?') + 1);
        }
        foreach (string pair in 
            System.Text.RegularExpressions.Regex.Split(query, ResourceStrings.GetString(1346603769)))
        {
            string[] parts = 
                System.Text.RegularExpressions.Regex.Split(pair, ResourceStrings.GetString(1346603761));
            // A pair that does not split into exactly two parts gets an empty value; a repeated
            // name adds to the existing key.
            values.Add(parts[0], parts.Length == 2 ? parts[1] : string.Empty);
        }
        return values;
    }
}
