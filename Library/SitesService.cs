using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph;
using Microsoft.Graph.Models;

internal sealed class SitesService(IGraphConfigurationResolver configurationResolver, GraphService graphService)
    : GraphBaseService(configurationResolver, graphService)
        , ISitesService
{
    /// <summary>
    /// Gets a SharePoint site by hostname and site path using Microsoft Graph API.
    /// </summary>
    /// <param name="relativePath">The site path - "/" for root site, "/sites/sitename" for subsite</param>
    /// <param name="host">The SharePoint hostname (e.g., "contoso.sharepoint.com")</param>
    /// <returns>The SharePoint site if found, null otherwise</returns>
    public Site GetSharePointSite(string relativePath, string host)
    {
        ThrowIf.Argument.IsEmpty(relativePath, nameof(relativePath));
        ThrowIf.Argument.IsEmpty(host, nameof(host));

        // Graph addresses a site by path as "{hostname}:{path}", so "contoso.sharepoint.com" and
        // "/sites/hr" become "contoso.sharepoint.com:/sites/hr".
        return TaskHelper.ExecuteSyncTask(() => 
            GraphService.Application.Sites[host + ':' + relativePath].GetAsync(x =>
            {
                // The retry option carries a label for this call and the number 10, and applies
                // only to this request.
                x.Options = [GraphService.RetryHandlerOption($"GetSharePointSite {host} from {relativePath}", 10)];
            }));
    }

    /// <summary>
    /// Gets all SharePoint lists from a specific site.
    /// </summary>
    /// <param name="siteId">The site ID</param>
    /// <param name="select">Optional fields to select</param>
    /// <returns>List of SharePoint lists</returns>
    public List<Microsoft.Graph.Models.List> GetSiteSharePointLists(string siteId, string? select = null)
    {
        ThrowIf.Argument.IsEmpty(siteId, nameof(siteId));

        var lists = new List<Microsoft.Graph.Models.List>();

        var response = TaskHelper.ExecuteSyncTask(() =>
            GraphService.Application.Sites[siteId].Lists.GetAsync(x =>
            {
                x.Options = [GraphService.RetryHandlerOption($"GetSiteSharePointLists in {siteId}", 10)];

                if (!string.IsNullOrEmpty(select))
                {
                    // The split is on the comma alone, so "id, name" sends " name" with its
                    // leading space.
                    x.QueryParameters.Select = select.Split(',');
                }

                // Top only sets the page size; the total count returned is not capped by it.
                x.QueryParameters.Top = ConfigurationResolver.MicrosoftGraphPageSize;
            }));

        // The first page came from the request above; the iterator follows each next link until no
        // page is left, so the result holds every list and not just the first Top items.
        var pageIterator = PageIterator<Microsoft.Graph.Models.List, ListCollectionResponse>
            .CreatePageIterator(GraphService.Application, response!, x =>
            {
                lists.Add(x);

                // Returning true keeps the iterator going; false would stop paging after the
                // current item.
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return lists;
    }

    /// <summary>
    /// Gets all SharePoint document libraries (drives) from a specific site.
    /// </summary>
    /// <param name="siteId">The site ID</param>
    /// <param name="select">Optional fields to select</param>
    /// <returns>List of document libraries</returns>
    public List<Drive> GetSiteSharePointDrives(string siteId, string? select = null)
    {
        ThrowIf.Argument.IsEmpty(siteId, nameof(siteId));

        var drives = new List<Drive>();

        var response = TaskHelper.ExecuteSyncTask(() =>
            GraphService.Application.Sites[siteId].Drives.GetAsync(x =>
            {
                x.Options = [GraphService.RetryHandlerOption($"GetSiteSharePointDrives in {siteId}", 10)];

                if (!string.IsNullOrEmpty(select))
                {
                    x.QueryParameters.Select = select.Split(',');
                }

                x.QueryParameters.Top = ConfigurationResolver.MicrosoftGraphPageSize;
            }));

        // Same paging as for lists: the first response is the starting page and the rest are
        // fetched through next links.
        var pageIterator = PageIterator<Drive, DriveCollectionResponse>
            .CreatePageIterator(GraphService.Application, response!, x =>
            {
                drives.Add(x);

                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return drives;
    }

    /// <summary>
    /// Deletes a SharePoint list from a site.
    /// </summary>
    /// <param name="siteId">The site ID</param>
    /// <param name="listId">The list ID</param>
    public void RemoveSiteSharePointList(string siteId, string listId)
    {
        ThrowIf.Argument.IsEmpty(siteId, nameof(siteId));
        ThrowIf.Argument.IsEmpty(listId, nameof(listId));

        TaskHelper.ExecuteSyncTask(() => 
            GraphService.Application.Sites[siteId].Lists[listId].DeleteAsync(x =>
            {
                // Deleting a list cannot be undone; a retry after a delete that did succeed asks
                // to remove a list that is already gone.
                x.Options = [GraphService.RetryHandlerOption($"RemoveSiteSharePointList {listId} from {siteId}", 10)];
            }));
    }
}
