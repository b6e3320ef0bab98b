using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using System;

namespace MelveVia.Migrate.Migration.Microsoft.Models
{
    /// <summary>
    /// Provides methods for processing and manipulating SharePoint-related URLs and paths, including extracting parent
    /// and base URLs and constructing share object addresses.
    /// </summary>
    /// <remarks>The SharePointPathHelper class is intended for local processing and manipulation of
    /// SharePoint URLs and does not perform any network operations. All methods are static and thread-safe.</remarks>
    public static class SharePointPathHelper
    {
        #region Public Methods

        /// <summary>
        /// Gets the parent path from a relative SharePoint URL.
        /// </summary>
        /// <param name="serverRelativeUrl">The server-relative URL.</param>
        /// <returns>The parent path string.</returns>
        public static string GetParentPath(string serverRelativeUrl)
        {
            // A null path throws here. A path with no slash yields an empty string, not the input.
            ThrowIf.Argument.IsNull(serverRelativeUrl, nameof(serverRelativeUrl));
            // Only the last segment is removed, so "/sites/a/doc.docx" becomes "/sites/a". A
            // trailing slash is removed on its own, so "/sites/a/" becomes "/sites/a".
            var slashPosition = serverRelativeUrl.LastIndexOf('/');
            serverRelativeUrl = slashPosition != -1 ? serverRelativeUrl.Substring(0, slashPosition) : string.Empty;
            return serverRelativeUrl;
        }

        /// <summary>
        /// Gets the base URL from the provided SharePoint site URL.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site URL from which to extract the base URL. Cannot be null or empty.</param>
        /// <param name="includePort">true to include the port, if there is any.</param>
        /// <returns>A string containing the protocol, host, and optional port of the site URL, formatted as the base URL.</returns>
        public static string GetBaseUrl(string siteUrl, bool includePort = true)
        {
            ThrowIf.Argument.IsNull(siteUrl, nameof(siteUrl));
            // Throws UriFormatException for relative or malformed input, because the Uri
            // constructor needs an absolute URI.
            var url = new Uri(siteUrl);

            var port = string.Empty;
            // Uri reports the scheme default port (443 for https) when none is written, so with
            // includePort the result gains ":443". Only -1 (no port known) or 0 is skipped by this
            // check, and -1 is not excluded.
            if (url.Port != 0 && includePort)
            {
                port = ":" + url.Port.ToString();
            }

            return url.Scheme + "://" + url.Host + port;
        }

        /// <summary>
        /// Constructs the complete share object path by combining OneDrive configuration details with the specified
        /// path.
        /// </summary>
        /// <param name="oneDriveConfig">The OneDrive configuration that provides the authentication URL and the server-relative URL.</param>
        /// <param name="path">The additional path to append to the constructed base share path. Can be null or empty to include only the base
        /// path.</param>
        /// <returns>A string representing the full share object path, composed of the base path from the OneDrive configuration
        /// and the specified path. Returns null if both <paramref name="oneDriveConfig"/> and <paramref name="path"/>
        /// are null.</returns>
        public static string GetShareObjectPath(IOneDriveConfig oneDriveConfig, string path)
        {
            if (oneDriveConfig == null && path == null)
            {
                return null;
            }
            // When only the config is null, GetBaseUrl receives null and throws. When only the
            // path is null, the result ends with a trailing "/". Path slashes are trimmed on both
            // ends, so "/Docs/" becomes "…/Docs".
            return SharePointPathHelper.GetBaseUrl(oneDriveConfig?.AuthenticateUrl) + oneDriveConfig?.ServerRelativeUrl + "/" + path?.Trim('/');
        }
        #endregion Public Methods
    }
}
