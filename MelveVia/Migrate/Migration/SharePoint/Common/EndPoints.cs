/*
 * Builds REST resource URLs by appending fixed path segments to a target site URL, with list and
 * item GUIDs inserted in their default string form between segments. Each nested class groups the
 * URLs for one kind of resource. Nothing is encoded or checked, so callers must pass a site URL
 * and query already in the form the segments expect.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common;

public static class EndPoints
{
    public static class Group
    {
        public static string Groups(string targetSiteUrl) => targetSiteUrl + StringDecoder.GetString(556609602);
    }

    public static class List
    {
        public static string GetDocumentLibraryItems(string targetSiteUrl, System.Guid listUniqueId) =>
            targetSiteUrl + StringDecoder.GetString(556609629) +
            listUniqueId + StringDecoder.GetString(556609977) + StringDecoder.GetString(556609937) + StringDecoder.GetString(556610023) +
            StringDecoder.GetString(556610031) + StringDecoder.GetString(556610023) + StringDecoder.GetString(556610046) + StringDecoder.GetString(556610010);
    }

    public static class SharingLink
    {
        /// <summary>
        /// ShareLink and UnshareLink share the prefix and middle segments and differ only in the
        /// final segment.
        /// </summary>
        public static string ShareLink(string targetSiteUrl, System.Guid listUniqueId, System.Guid itemId) =>
            targetSiteUrl + StringDecoder.GetString(556613362) + listUniqueId + StringDecoder.GetString(556613326) +
            itemId + StringDecoder.GetString(556613163);

        public static string UnshareLink(string targetSiteUrl, System.Guid listUniqueId, System.Guid itemId) =>
            targetSiteUrl + StringDecoder.GetString(556613362) + listUniqueId + StringDecoder.GetString(556613326) +
            itemId + StringDecoder.GetString(556613182);
    }

    public static class User
    {
        public static string Users(string targetSiteUrl, string query) =>
            targetSiteUrl + StringDecoder.GetString(556613139) + query;
    }
}
