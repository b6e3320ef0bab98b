/*
 * Declares Graph calls to find a site, list its lists and drives, and remove a list.
 */
using System.Collections.Generic;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface ISitesService
{
    Site GetSharePointSite(string siteRelativePath, string hostname);
    /// <summary>
    /// Here List&lt;List&gt; is a generic list of Graph List objects, because
    /// Microsoft.Graph.Models is imported; selectFields defaults to null.
    /// </summary>
    List<List> GetSiteSharePointLists(string siteId, string selectFields = null);
    List<Drive> GetSiteSharePointDrives(string siteId, string selectFields = null);
    void RemoveSiteSharePointList(string siteId, string listId);
}
