using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using System;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// String helpers for building site and item addresses.
    /// </summary>
    public static class SharePointPathHelper
    {
        /// <summary>
        /// Gets the ParentPath value.
        /// </summary>
        /// <param name="serverRelativeUrl">SharePoint/OneDrive path</param>
        public static string GetParentPath(string serverRelativeUrl)
        {
            // Null throws; an empty string passes and yields an empty result.
            ThrowIf.Argument.IsNull(serverRelativeUrl, nameof(serverRelativeUrl));

            // Only the last segment is cut. "/sites/a/doc.txt" gives "/sites/a", "/x" gives "",
            // and a path with no slash gives "".
            var index = serverRelativeUrl.LastIndexOf('/');
            serverRelativeUrl = index != -1 ? serverRelativeUrl.Substring(0, index) : string.Empty;

            return serverRelativeUrl;
        }

        /// <summary>
        /// Gets the BaseUrl value.
        /// For example, passing in the site URL of "https://contoso.sharepoint.com/sites/example"
        /// would return "https://contoso.sharepoint.com"
        /// </summary>
        /// <param name="siteUrl">Value containing the site URL. For example, pass in the site URL of "https://contoso.sharepoint.com/sites/example"</param>
        /// <param name="includePort">Specifies to include the port in the returned URL</param>
        public static string GetBaseUrl(string siteUrl, bool includePort = true)
        {
            // A null URL throws; a relative or malformed one makes the Uri constructor throw.
            ThrowIf.Argument.IsNull(siteUrl, nameof(siteUrl));

            var uri = new Uri(siteUrl);
            var port = string.Empty;

            if (!uri.IsDefaultPort & includePort)
            {
                port = ":" + uri.Port;
            }

            return uri.Scheme + @"://" + uri.Host + port;
        }

        /// <summary>
        /// Gets the ShareObjectPath value.
        /// </summary>
        public static string GetShareObjectPath(IOneDriveConfig oneDriveConfig, string path)
        {
            if (oneDriveConfig == null && path == null) return null;

            // Joins base URL, configured server-relative URL, a slash and the path with its outer
            // slashes trimmed. With a null config and a non-null path, GetBaseUrl gets null and
            // throws.
            return GetBaseUrl(oneDriveConfig?.AuthenticateUrl) + oneDriveConfig?.ServerRelativeUrl + @"/" + path?.Trim('/');
        }
    }
}
