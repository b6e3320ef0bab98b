/*
 * Builds the storage names of the link maps for one domain, so that every caller uses the same
 * name for the same map.
 */
using MelveVia.Migrate.Common;

/// <summary>
/// Names of the stored link maps for a domain
/// </summary>
internal static class LinkMapNames
{
    public static string GetForwardLinkMapName(string domain)
    {
        ThrowIf.Argument.IsEmpty(domain, "domain");
        // For the domain "example.com" this gives "google-linkmap-example.com-forward". The name
        // is the lookup key, so changing any text here refers to a different stored map.
        return "google-linkmap-" + domain + "-forward";
    }

    public static string GetReverseLinkMapName(string domain)
    {
        ThrowIf.Argument.IsEmpty(domain, "domain");
        return "google-linkmap-" + domain + "-reverse";
    }

    public static string GetOffice365ByPathLinkMapName(string domain)
    {
        ThrowIf.Argument.IsEmpty(domain, "domain");
        // Unlike the Google names, the three Office 365 names end in "-v3", and they come in
        // by-path, by-GUID and reverse forms.
        return "office365-linkmap-" + domain + "-bypath-v3";
    }

    public static string GetOffice365ByGuidLinkMapName(string domain)
    {
        ThrowIf.Argument.IsEmpty(domain, "domain");
        return "office365-linkmap-" + domain + "-byguid-v3";
    }

    public static string GetOffice365ReverseLinkMapName(string domain)
    {
        ThrowIf.Argument.IsEmpty(domain, "domain");
        return "office365-linkmap-" + domain + "-reverse-v3";
    }
}
