/*
 * Declares SharePoint site operations on Graph models: find a site by relative path and hostname,
 * list its lists and drives, and remove a list.
 */
using System.Collections.Generic;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface ISitesService
    {
        Site GetSharePointSite(string siteRelativePath, string hostname);
        /// <summary>
        /// selectFields is optional and null when left out, as in GetSiteSharePointDrives.
        /// </summary>
        List<List> GetSiteSharePointLists(string siteId, string selectFields = null);
        List<Drive> GetSiteSharePointDrives(string siteId, string selectFields = null);
        void RemoveSiteSharePointList(string siteId, string listId);
    }
}
