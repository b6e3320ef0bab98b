/*
 * Builds absolute Box API 2.0 request URLs for folders, files, groups, collections, collection
 * items, users, file downloads and collaborations, and holds shared constants for item types and
 * identifiers. Overloads that take a parameter collection and a BoxPaging pass their base URL to
 * AddParameters, which appends a query string. The overloads without those arguments return only
 * the path.
 */
using System.Collections.Specialized;
using MelveVia.Migrate.Migration.Box.Models;

namespace MelveVia.Migrate.Migration.Box;

public class BoxEndPoints
{
    public const int USER_MAX_PAGE_SIZE = 1000;
    public const string ROOT_FOLDER_ID = "0";
    public const string BOX_API_URI = "https://api.box.com/2.0/";
    public const string TYPE_FILE = "file";
    public const string TYPE_FOLDER = "folder";
    public const string TYPE_WEB_LINK = "web_link";
    public const string REFRESH_TOKEN = "refresh_token";
    public const string FAVORITES_COLLECTION_TYPE = "Favorites";
    public const string BOX_NOTE = ".boxnote";

    /// <summary>
    /// Builds the folder URL from the single-argument overload, then appends any query parameters
    /// and paging.
    /// </summary>
    public static string FoldersEndpointString(string folderId, NameValueCollection parameters,
        BoxPaging paging)
    {
        return AddParameters($"{FoldersEndpointString(folderId)}", parameters, paging);
    }

    public static string FileEndpointString(string fileId, NameValueCollection parameters,
        BoxPaging paging)
    {
        return AddParameters($"{FileEndpointString(fileId)}", parameters, paging);
    }

    public static string FileEndpointString(string fileId)
    {
        // A null or empty id leaves the URL ending in "files/", the bare collection path.
        return $@"https://api.box.com/2.0/files/{(string.IsNullOrEmpty(fileId) ? string.Empty : fileId)}";
    }

    public static string FoldersEndpointString(string folderId)
    {
        // Same rule as FileEndpointString: a null or empty id yields a URL ending in "folders/".
        return $@"https://api.box.com/2.0/folders/{(string.IsNullOrEmpty(folderId) ? string.Empty : folderId)}";
    }

    public static string GroupsEndpointString(NameValueCollection parameters,
        BoxPaging paging)
    {
        return AddParameters($"{GroupsEndpointString()}", parameters, paging);
    }

    public static string CollectionEndpointString(NameValueCollection parameters,
        BoxPaging paging)
    {
        return AddParameters($"{BOX_API_URI}collections", parameters, paging);
    }

    public static string CollectionItemsEndpointString(string collectionId, NameValueCollection parameters,
        BoxPaging paging)
    {
        return AddParameters($"{BOX_API_URI}collections/{collectionId}/items", parameters, paging);
    }

    public static string GroupsEndpointString()
    {
        return "https://api.box.com/2.0/groups";
    }

    public static string FileDownloadEndpoint(string fileId)
    {
        return @"https://api.box.com/2.0/files/" + fileId + @"/content";
    }

    public static string UserEndpointString(NameValueCollection parameters, BoxPaging paging)
    {
        return AddParameters($"{BOX_API_URI}users", parameters, paging);
    }

    public static string CollaborationsFolderPathEndpoint(string folderId)
    {
        return $"{BOX_API_URI}folders/{folderId}/collaborations";
    }

    public static string CollaborationsFilePathEndpoint(string fileId)
    {
        return @"https://api.box.com/2.0/files/" + fileId + @"/collaborations";
    }

    /// <summary>
    /// Joins each key=value pair, with '?' before the first pair and '&amp;' before the rest. For
    /// example, {fields=name, limit=10} gives "?fields=name&amp;limit=10". Paging is read only
    /// inside the non-null branch, so a null collection returns the uri unchanged even when paging
    /// is given.
    /// </summary>
    private static string AddParameters(string uri, NameValueCollection parameters, BoxPaging paging)
    {
        var sb = new System.Text.StringBuilder();
        if (parameters != null)
        {
            var first = true;
            foreach (string key in parameters)
            {
                if (first)
                {
                    sb.Append('?');
                    first = false;
                }
                else
                {
                    sb.Append('&');
                }

                sb.Append(key);
                sb.Append('=');
                // For a key with several values, the NameValueCollection indexer returns them
                // joined by commas.
                sb.Append(parameters[key]);
            }

            if (paging != null)
            {
                // An empty collection emits no pairs, so paging has to open the query with '?'.
                // Otherwise it continues the query with '&'.
                sb.Append(parameters.Count == 0 ? '?' : '&');
                sb.Append(ObjectExtensions.ToQueryString(paging, "BoxPaging"));
            }
        }

        return $"{uri}{sb}";
    }
}
