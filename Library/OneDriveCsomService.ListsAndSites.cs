/*
 * Reads and changes SharePoint sites through the client object model: it lists lists and
 * libraries, reads a site's throttling limit, pages through tenant site collections, resolves an
 * email to a login name, walks subsites into a caller's dictionary, checks for a subsite and
 * creates a document library. Each public method opens its own client context, queues loads and
 * runs ExecuteQuery. After success, all of them except CheckSubSiteExists call
 * UpdateThrottlingState(false). On any exception each calls HandleException and, while retry is
 * below ConfigurationResolver.RetryCount, raises retry, passes a WebException to
 * HandleWebException and calls itself again. Once the count is used up it throws what Throw(exc)
 * returns.
 */
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint.Common;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using PrincipalType = global::Microsoft.SharePoint.Client.Utilities.PrincipalType;

internal sealed partial class OneDriveCsomService : ThrottlingRetryHandler, IOneDriveCsom
{
    /// <summary>
    /// Takes two server round trips: GetSiteAndWeb loads the site and web ids, then the list
    /// collection is loaded. BuildInternalSharePointLists applies the two flags and stamps each
    /// result with those ids.
    /// </summary>
    public List<InternalSharePointList> GetLists(string siteUrl, bool includeDocumentLibraries, bool getAllFields, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            // GetSiteAndWeb runs its own ExecuteQuery, so site.Id and web.Id are already loaded
            // before the list query is queued.
            var (site, web) = GetSiteAndWeb(clientContext);

            var lists = clientContext.Web.Lists;
            clientContext.Load(lists, CsomExpressionHelper.CreateListCollectionLoadExpressions());
            clientContext.ExecuteQuery();
            
            UpdateThrottlingState(false);

            return SharePointHelper.BuildInternalSharePointLists(lists.ToList(), includeDocumentLibraries, getAllFields, site.Id, web.Id);
        }
        catch (Exception exc)
        {
            HandleException(exc);
            // retry counts attempts already failed. With RetryCount 3 and a first call at 0, the
            // method runs up to four times, then throws on the fourth failure.
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;
                if (exc is WebException webExc)
                {
                    HandleWebException(siteUrl, retry, webExc, null, null, null);
                }
                // The recursive call opens a fresh client context, because the current one is
                // disposed when this block exits.
                return GetLists(siteUrl, includeDocumentLibraries, getAllFields, retry);
            }
            throw Throw(exc);
        }
    }

    /// <summary>
    /// Loads the whole Site object, although only MaxItemsPerThrottledOperation is read from it.
    /// </summary>
    public uint GetMaxItemsPerThrottledOperation(string siteUrl, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            clientContext.Load(clientContext.Site);
            clientContext.ExecuteQuery();

            UpdateThrottlingState(false);

            return clientContext.Site.MaxItemsPerThrottledOperation;
        }
        catch (Exception exc)
        {
            HandleException(exc);
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;
                if (exc is WebException webExc)
                {
                    HandleWebException(siteUrl, retry, webExc, null, null, null);
                }
                return GetMaxItemsPerThrottledOperation(siteUrl, retry);
            }
            throw Throw(exc);
        }
    }

    public List<SitePropertiesCsom> GetSiteCollections(string adminSiteUrl, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(adminSiteUrl, nameof(adminSiteUrl));

        // The list lives outside the try. After a failure, the recursive retry builds and returns
        // its own list, and the pages gathered so far in this call are dropped.
        var siteCollections = new List<SitePropertiesCsom>();

        try
        {
            using var clientContext = GetSharePointContext(adminSiteUrl);
            var tenant = new Tenant(clientContext);

            // The platform setting picks the paging API. The FromSharePoint call takes a filter
            // string on its first page, and GetSiteProperties starts at index 0.
            var fromXml = ConfigurationResolver.Configuration.MigrationPlatform == MigrationPlatformExport.SharePointFromXml;
            var siteCollectionsToList = fromXml
                ? tenant.GetSitePropertiesFromSharePoint("Type -ne 'RedirectSite#0'", true)
                : tenant.GetSiteProperties(0, true);

            // Each pass loads one page and asks for the next. The loop ends when the paging branch
            // below sets the collection to null.
            while (siteCollectionsToList != null)
            {
                clientContext.Load(siteCollectionsToList);
                clientContext.ExecuteQuery();

                if (siteCollectionsToList.Count > 0)
                {
                    // Only Title and Url are kept. Sites whose template IsSpecialSite matches are
                    // skipped.
                    siteCollections.AddRange(siteCollectionsToList
                        .Where(site => !IsSpecialSite(site))
                        .Select(site => new SitePropertiesCsom
                        {
                            Title = site.Title,
                            Url = site.Url
                        }));
                }

                if (fromXml)
                {
                    // The string continuation token is passed back as the next call's first
                    // argument. A null or empty token means the last page was read.
                    var nextIndex = siteCollectionsToList.NextStartIndexFromSharePoint;
                    siteCollectionsToList = string.IsNullOrEmpty(nextIndex) ? null : tenant.GetSitePropertiesFromSharePoint(nextIndex, true);
                }
                else
                {
                    var nextIndex = siteCollectionsToList.NextStartIndex;
                    // The numeric index continues paging only while it is above zero. A value of 0
                    // ends the loop.
                    siteCollectionsToList = nextIndex > 0 ? tenant.GetSiteProperties(nextIndex, true) : null;
                }
            }
        }
        catch (Exception exc)
        {
            HandleException(exc);
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;
                if (exc is WebException webExc)
                {
                    HandleWebException(adminSiteUrl, retry, webExc, null, null, null);
                }

                return GetSiteCollections(adminSiteUrl, retry);
            }

            throw Throw(exc);
        }

        return siteCollections;
    }

    /// <summary>
    /// Uses ordinal, case-sensitive string.Equals on the template name. A template differing from
    /// these strings only in letter case is not treated as special.
    /// </summary>
    private static bool IsSpecialSite(SiteProperties site) =>
        "SRCHCEN#0".Equals(site.Template) ||
        "SPSPERS#10".Equals(site.Template) ||
        "REDIRECTSITE#0".Equals(site.Template);

    /// <summary>
    /// Resolves the email against all principal sources, limited to users, with the web's SiteUsers
    /// as the container. It returns the matched login name, or null when nothing resolves.
    /// </summary>
    public string GetPersonPropertiesFromEmail(string siteUrl, string email, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(email, nameof(email));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var web = clientContext.Web;

            var result = Utility.ResolvePrincipal(
                clientContext,
                web,
                email,
                PrincipalType.User,
                PrincipalSource.All,
                web.SiteUsers,
                true);

            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            // A null Value means no principal matched. Control then falls past the try to the
            // final return null.
            if (result.Value != null)
            {
                return result.Value.LoginName;
            }
        }
        catch (Exception exc)
        {
            HandleException(exc);
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;
                if (exc is WebException webExc)
                {
                    HandleWebException(siteUrl, retry, webExc, null, null, null);
                }
                return GetPersonPropertiesFromEmail(siteUrl, email, retry);
            }
            throw Throw(exc);
        }

        return null;
    }

    /// <summary>
    /// Fills allSites, keyed by absolute URL, with the site at siteUrl and, when the configuration
    /// flag is set, every web beneath it, found depth first. The method changes the caller's
    /// dictionary instead of returning a result.
    /// </summary>
    public void GetSubSiteCollections(string siteUrl, Dictionary<string, ISharePointTeamSiteExport> allSites, bool includeSubSiteCollections = true, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsNull(allSites, nameof(allSites));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var web = clientContext.Web;

            clientContext.Load(web,
                s => s.Webs,
                s => s.Title);

            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            // The current site is added only when includeSubSiteCollections is true. Its display
            // path is the local path of the context URL, and its title is the loaded web Title.
            if (!allSites.ContainsKey(clientContext.Url) && includeSubSiteCollections)
            {
                var uri = new Uri(clientContext.Url);
                allSites.Add(clientContext.Url, new SharePointTeamSiteExport(uri.LocalPath, web.Title)
                { 
                    SiteUrl = clientContext.Url 
                });
            }

            if (ConfigurationResolver.Configuration.SharePointOnPremiseIncludeSubSiteCollections)
            {
                foreach (var webSub in web.Webs)
                {
                    var key = $"{SharePointPathHelper.GetBaseUrl(clientContext.Url, ConfigurationResolver.IsSharePointOnPremise)}{webSub.ServerRelativeUrl}";
                    // ContainsKey stops a web already recorded from being added or walked twice.
                    // The recursive call uses the default includeSubSiteCollections of true.
                    if (!allSites.ContainsKey(key))
                    {
                        allSites.Add(key, new SharePointTeamSiteExport(webSub.ServerRelativeUrl, webSub.Title) { SiteUrl = key });
                        GetSubSiteCollections(key, allSites);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            HandleException(exc);
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;
                if (exc is WebException webExc)
                {
                    HandleWebException(siteUrl, retry, webExc, null, null, null);
                }
                // A retry reuses the same dictionary. Entries added before the failure stay, and
                // the ContainsKey checks skip them.
                GetSubSiteCollections(siteUrl, allSites, includeSubSiteCollections, retry);
                return;
            }

            throw Throw(exc);
        }
    }

    /// <summary>
    /// Loads the child webs and tests whether any child's Url equals subSiteName, ignoring case.
    /// Web.Url is an absolute URL, so the name must be given in that same form to match.
    /// </summary>
    public bool CheckSubSiteExists(string siteUrl, string subSiteName, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(subSiteName, nameof(subSiteName));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var web = clientContext.Web;

            clientContext.Load(web,
                s => s.Webs,
                s => s.Title);

            clientContext.ExecuteQuery();

            return web.Webs.Any(w => !string.IsNullOrEmpty(w.Url) && w.Url.Equals(subSiteName, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception exc)
        {
            HandleException(exc);
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;
                if (exc is WebException webExc)
                {
                    // A 401 response returns false at once, without calling HandleWebException or
                    // retrying further. This happens only while retries remain; once they are used
                    // up, the exception is thrown like any other.
                    if (webExc.Response != null && ((HttpWebResponse)webExc.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return false;
                    }

                    HandleWebException(siteUrl, retry, webExc, null, null, null);
                }
                return CheckSubSiteExists(siteUrl, subSiteName, retry);
            }

            throw Throw(exc);
        }
    }

    /// <summary>
    /// Adds a library with the given title, then fetches it again by that title so it can be loaded
    /// with the full list load expressions. It returns the result shaped like GetLists output.
    /// </summary>
    public InternalSharePointList CreateDocumentLibrary(string siteUrl, string libraryName, bool includeDocumentLibraries, bool getAllFields, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(libraryName, nameof(libraryName));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var (site, web) = GetSiteAndWeb(clientContext);

            var creationInfo = new ListCreationInformation
            {
                Title = libraryName,
                TemplateType = (int)ListTemplateType.DocumentLibrary
            };

            // The library is created on the server when this query runs. A retry after a later
            // failure calls Lists.Add again with the same title.
            clientContext.Web.Lists.Add(creationInfo);
            clientContext.ExecuteQuery();

            var newList = clientContext.Web.Lists.GetByTitle(libraryName);
            clientContext.Load(newList, CsomExpressionHelper.CreateListLoadExpressions());
            clientContext.ExecuteQuery();

            UpdateThrottlingState(false);

            return SharePointHelper.BuildInternalSharePointList(newList, includeDocumentLibraries, getAllFields, site.Id, web.Id);
        }
        catch (Exception exc)
        {
            HandleException(exc);
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;
                if (exc is WebException webExc)
                {
                    HandleWebException(siteUrl, retry, webExc, null, null, null);
                }
                return CreateDocumentLibrary(siteUrl, libraryName, includeDocumentLibraries, getAllFields, retry);
            }
            throw Throw(exc);
        }
    }

    /// <summary>
    /// Shared by GetLists and CreateDocumentLibrary. It loads only the Id properties and runs its
    /// own ExecuteQuery on the caller's context, so other properties of the returned objects are
    /// not loaded here.
    /// </summary>
    private static (Site Site, Web Web) GetSiteAndWeb(ClientContext clientContext)
    {
        Site site = clientContext.Site;
        Web web = clientContext.Web;
        clientContext.Load(site, s => s.Id);
        clientContext.Load(web, w => w.Id);
        clientContext.ExecuteQuery();
        return (site, web);
    }
}
