/*
 * Carries out SharePoint Online changes and lookups through CSOM client contexts: site admin
 * changes, list field creation, queued personal site creation, team site and subsite creation,
 * list item deletion, field existence checks, and sharing-link ACLs for an item. Every public
 * method follows the same shape. It validates its arguments, opens a context with
 * GetSharePointContext, queues requests, and sends them with ExecuteQuery. After a successful
 * round trip it calls UpdateThrottlingState(false). On any exception it logs, passes WebExceptions
 * to HandleWebException, and calls itself again with retry raised by one until
 * ConfigurationResolver.RetryCount is reached, then throws WrapException. The only state kept
 * across calls is cachedGroups, which BuildObjectSharingSettings fills so each sharing-link group
 * is loaded once per site.
 */
using MelveVia.Migrate.Migration.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using NLog;
using File = Microsoft.SharePoint.Client.File;
using Group = Microsoft.SharePoint.Client.Group;
using List = Microsoft.SharePoint.Client.List;
using System.IO;
using System.Collections.Concurrent;
using MelveVia.Migrate.Migration.Report;
using Microsoft.Kiota.Abstractions;
using HtmlAgilityPack;
using Microsoft.Graph;


internal sealed partial class OneDriveCsomService : ThrottlingRetryHandler, IOneDriveCsom
{
    private static readonly Logger logger = LogManager.GetLogger(typeof(OneDriveCsomService).ToString());

    private int attemptCount;

    /// <summary>
    /// Lookups scan this set by group Id plus context URL instead of relying on set membership, so
    /// the same Id from two different sites is kept as two entries.
    /// </summary>
    private readonly HashSet<Group> cachedGroups = new HashSet<Group>();

    public OneDriveCsomService(IConfigurationResolver config): base(config)
    {
    }


    /// <summary>
    /// The add flag chooses between granting and revoking site collection admin rights for admin on
    /// the site named by primarySmtpAdress. The method returns true on success and never returns
    /// false: once retries run out it throws.
    /// </summary>
    public bool AddRemoveAdministrator(string primarySmtpAdress, string admin, bool add, string url, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(primarySmtpAdress, $"{nameof(primarySmtpAdress)}");
        ThrowIf.Argument.IsEmpty(admin, $"{nameof(admin)}");
        ThrowIf.Argument.IsNull(add, $"{nameof(add)}");
        ThrowIf.Argument.IsEmpty(url, $"{nameof(url)}");

        try
        {
            logger.Debug("Adding {0} as Admin: {1} - Url: {2}", add ? "" : "User/Group", admin, primarySmtpAdress);
            logger.Debug(url);

            // The Tenant object is built on this context, so url has to reach a site where tenant
            // administration calls are accepted.
            using (var ctx = GetSharePointContext(url))
            {
                var tenant = new Tenant(ctx);
                // SetSiteAdmin is only queued here; nothing reaches the server until the
                // ExecuteQuery on the next line.
                tenant.SetSiteAdmin(primarySmtpAdress, admin, add);
                tenant.Context.ExecuteQuery();
                UpdateThrottlingState(false);
            }

            logger.Debug("Done Adding {0} as Admin: {1} - Url: {2}", admin, add ? "" : "User/Group", primarySmtpAdress);

            return true;
        }
        catch (Exception ex)
        {
            LogException(ex);

            // Retries recurse with retry raised by one. With RetryCount 3, the calls run with
            // retry 0, 1, 2 and 3, and the fourth failure throws, so there are at most four
            // attempts.
            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webEx)
                {
                    // Only WebExceptions go through the base handler before the next attempt; any
                    // other exception type is retried at once.
                    HandleWebException(primarySmtpAdress, retry, webEx, null, null, null);
                }
                return AddRemoveAdministrator(primarySmtpAdress, admin, add, url, retry);
            }

            // Reached only after the retry budget is spent; the caller gets the wrapped form of
            // the last exception.
            throw WrapException(ex);
        }
    }

    /// <summary>
    /// The target list is found by the documentTemplateId Guid, not by name.
    /// listInternalNameOrTitle is used only to load the new field afterwards. Adding the field,
    /// updating the list and loading the field all travel in the single ExecuteQuery, so a field
    /// that cannot be found under that name makes the whole query fail and enters the retry path.
    /// </summary>
    public void CreateListFieldFromXml(string url, string listInternalNameOrTitle, Guid documentTemplateId, string xml, bool typeAsString, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, $"{nameof(url)}");
        ThrowIf.Argument.IsEmpty(listInternalNameOrTitle, $"{nameof(listInternalNameOrTitle)}");
        ThrowIf.Argument.IsNull(documentTemplateId, $"{nameof(documentTemplateId)}");
        ThrowIf.Argument.IsEmpty(xml, $"{nameof(xml)}");
        ThrowIf.Argument.IsNull(typeAsString, $"{nameof(typeAsString)}");

        try
        {
            using (var ctx = GetSharePointContext(url))
            {
                // Select the list in SharePoint
                var list = ctx.Web.Lists.GetById(documentTemplateId);

                // AddFieldInternalNameHint makes SharePoint take the internal name from the Name
                // attribute in the XML instead of deriving it from the display name.
                list.Fields.AddFieldAsXml(xml, typeAsString, AddFieldOptions.AddFieldInternalNameHint);
                list.Update();

                var field = list.Fields.GetByInternalNameOrTitle(listInternalNameOrTitle);
                ctx.Load(field, f => f.InternalName, f => f.Title);
                ctx.ExecuteQuery();
            }

            UpdateThrottlingState(false);
        }
        catch (Exception ex)
        {
            LogException(ex);

            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webEx)
                {
                    HandleWebException(url, retry, webEx, null, null, null);
                }
                CreateListFieldFromXml(url, listInternalNameOrTitle, documentTemplateId, xml, typeAsString, retry);
                return;
            }

            throw WrapException(ex);
        }
    }

    /// <summary>
    /// Queues OneDrive personal site creation for every address in emails through the user profile
    /// loader of the context for adminUrl. Only adminUrl is validated; emails is passed on as
    /// given.
    /// </summary>
    public void CreatePersonalSiteEnqueueBulk(string adminUrl, string[] emails, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(adminUrl, $"{nameof(adminUrl)}");

        try
        {
            using (var ctx = GetSharePointContext(adminUrl))
            {
                var userProfile = ProfileLoader.GetProfileLoader(ctx);
                userProfile.CreatePersonalSiteEnqueueBulk(emails);
                userProfile.Context.ExecuteQuery();
            }

            UpdateThrottlingState(false);
        }
        catch (Exception ex)
        {
            LogException(ex);

            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webEx)
                {
                    HandleWebException(adminUrl, retry, webEx, null, null, null);
                }
                CreatePersonalSiteEnqueueBulk(adminUrl, emails, retry);
                return;
            }

            throw WrapException(ex);
        }
    }

    /// <summary>
    /// See https://stackoverflow.com/questions/29833067/how-to-create-team-site-with-microsoft-teams-as-the-template-in-patnerportal-tea
    /// </summary>
    /// <param name="url"></param>
    /// <param name="newSiteUrl"></param>
    /// <param name="newSiteTitle"></param>
    /// <param name="owner"></param>
    /// <param name="retry"></param>
    public void CreateTeamSite(string url, string newSiteUrl, string newSiteTitle, string owner, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(url, $"{nameof(url)}");
        ThrowIf.Argument.IsEmpty(newSiteUrl, $"{nameof(newSiteUrl)}");
        ThrowIf.Argument.IsEmpty(newSiteTitle, $"{nameof(newSiteTitle)}");
        ThrowIf.Argument.IsEmpty(owner, $"{nameof(owner)}");

        try
        {
            // url only supplies the context for the Tenant calls; the site itself is created at
            // newSiteUrl, which is also the identifier used for web exception handling below.
            logger.Debug("CreateTeamSite {0} - {1} - {2}", newSiteUrl, newSiteTitle, owner);
            using (var ctx = GetSharePointContext(url))
            {
                var tenant = new Tenant(ctx);
                var siteCreationProperties = new SiteCreationProperties()
                {
                    Url = newSiteUrl,
                    Title = newSiteTitle,
                    Owner = owner,
                    Template = SharePointConstants.MigrationTeamSiteTemplate
                };

                // CreateSite returns a long-running operation. Only its IsComplete flag is loaded,
                // and that flag drives the wait loop.
                var spoOperation = tenant.CreateSite(siteCreationProperties);
                ctx.Load(tenant);
                ctx.Load(spoOperation, i => i.IsComplete); ;
                ctx.ExecuteQuery();
                // The loop polls every 30 seconds; RefreshLoad asks again for the properties
                // loaded earlier, here IsComplete. The loop has no limit of its own. It ends only
                // when the operation completes or a query throws, which sends control to the retry
                // path.
                while (!spoOperation.IsComplete)
                {
                    Thread.Sleep(30 * 1000);
                    spoOperation.RefreshLoad();
                    ctx.ExecuteQuery();
                }

                // Once provisioning has finished, the owner is also made site collection admin of
                // the new site in a further round trip.
                tenant.SetSiteAdmin(newSiteUrl, owner, true);
                tenant.Context.ExecuteQuery();
            }
            UpdateThrottlingState(false);
        }
        catch (Exception ex)
        {
            LogException(ex);

            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;

                if(ex is WebException webEx)
                {
                    HandleWebException(newSiteUrl, retry, webEx, null, null, null);
                }
                CreateTeamSite(url, newSiteUrl, newSiteTitle, owner, retry);
                return;
            }

            throw WrapException(ex);
        }
    }

    /// <summary>
    /// The new web is always added under the root web of the site collection behind siteUrl, even
    /// if siteUrl points to a deeper web. It inherits the parent's permissions and uses the same
    /// template constant as CreateTeamSite.
    /// </summary>
    public void CreateSubTeamSite(string siteUrl, ISharePointTeamSiteImport sharePointTeamSiteImport, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, $"{nameof(siteUrl)}");
        ThrowIf.Argument.IsNull(sharePointTeamSiteImport, $"{nameof(sharePointTeamSiteImport)}");

        try
        {
            using (var ctx = GetSharePointContext(siteUrl))
            {
                var creationInfo = new WebCreationInformation();
                creationInfo.Url = sharePointTeamSiteImport.SubSiteUrl;
                creationInfo.Title = sharePointTeamSiteImport.Name;
                creationInfo.Description = string.Empty;
                creationInfo.UseSamePermissionsAsParentSite = true;
                creationInfo.WebTemplate = SharePointConstants.MigrationTeamSiteTemplate;
                var newsWeb = ctx.Site.RootWeb.Webs.Add(creationInfo);
                ctx.ExecuteQuery();
            }
            UpdateThrottlingState(false);
        }
        catch (Exception ex)
        {
            LogException(ex);

            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webEx)
                {

                    // A 401 response is retried at once without going through HandleWebException.
                    // It still uses up one retry, so the recursion stays bounded by RetryCount.
                    if (webEx.Response != null &&
                        ((HttpWebResponse)webEx.Response)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        CreateSubTeamSite(siteUrl, sharePointTeamSiteImport, retry);
                        return;
                    }

                    HandleWebException(siteUrl, retry, webEx, null, null, null);
                }
                CreateSubTeamSite(siteUrl, sharePointTeamSiteImport, retry);
                return;
            }

            throw WrapException(ex);
        }
    }


    /// <summary>
    /// DeleteObject removes the item directly rather than moving it to the recycle bin. The delete
    /// is queued and sent in the one ExecuteQuery that follows.
    /// </summary>
    public void DeleteListItem(string sharePointUrl, Guid listId, int itemId, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(sharePointUrl, $"{nameof(sharePointUrl)}");
        ThrowIf.Argument.IsNull(listId, $"{nameof(listId)}");
        ThrowIf.Argument.IsNull(itemId, $"{nameof(itemId)}");

        try
        {
            using (var ctx = GetSharePointContext(sharePointUrl))
            {
                ctx.Web.Lists.GetById(listId).GetItemById(itemId).DeleteObject();
                ctx.ExecuteQuery();
            }
            UpdateThrottlingState(false);
        }
        catch (Exception ex)
        {
            LogException(ex);

            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webEx)
                {
                    HandleWebException(sharePointUrl, retry, webEx, null, null, null);
                }
                DeleteListItem(sharePointUrl, listId, itemId, retry);
                return;
            }

            throw WrapException(ex);
        }
    }

    /// <summary>
    /// The result depends on which identifiers are set. With a list Id, both a field Id and a name
    /// must match when both are given; otherwise whichever one is given is checked. A list Id with
    /// neither identifier falls through to false. Without a list Id, only siteFieldId is checked
    /// against the web's AvailableFields, and fieldInternalNameOrTitle is ignored.
    /// </summary>
    public bool FieldExists(string sharePointUrl, Guid documentTemplateId, string fieldInternalNameOrTitle, Guid siteFieldId, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(sharePointUrl, $"{nameof(sharePointUrl)}");

        try
        {
            using (var ctx = GetSharePointContext(sharePointUrl))
            {
                // Select the list in SharePoint
                Microsoft.SharePoint.Client.List? list = null;
                Microsoft.SharePoint.Client.Web site = ctx.Web;

                // Returning from inside the using block still disposes the context before the
                // value reaches the caller.
                if (documentTemplateId != Guid.Empty)
                {
                    list = site.Lists.GetById(documentTemplateId);
                    if (siteFieldId != Guid.Empty && !string.IsNullOrEmpty(fieldInternalNameOrTitle))
                    {
                        return list.FieldExistsById(siteFieldId) &&
                               list.FieldExistsByName(fieldInternalNameOrTitle);
                    }

                    if (siteFieldId != Guid.Empty)
                    {
                        return list.FieldExistsById(siteFieldId);
                    }

                    if (!string.IsNullOrEmpty(fieldInternalNameOrTitle))
                    {
                        return list.FieldExistsByName(fieldInternalNameOrTitle);
                    }
                }
                else
                {
                    // AvailableFields covers the fields usable in this web, including those
                    // inherited from parent webs. All of them are loaded in one round trip and
                    // then searched in memory.
                    var availableFields = site.AvailableFields;
                    ctx.Load(availableFields);
                    ctx.ExecuteQuery();
                    UpdateThrottlingState(false);

                    if (availableFields.FirstOrDefault(f => f.Id == siteFieldId) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            LogException(ex);

            if (retry < ConfigurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webEx)
                {
                    HandleWebException(sharePointUrl, retry, webEx, null, null, null);
                }
                return FieldExists(sharePointUrl, documentTemplateId, fieldInternalNameOrTitle, siteFieldId, retry);
            }

            throw WrapException(ex);
        }
    }
    /// <summary>
    /// Returns default unless the migration platform is WorksiteToDrive and SharePoint sharing is
    /// enabled. sharePointId and driveId appear only in log messages. Errors from
    /// LoadObjectSharingSettings propagate to the caller. Errors inside the role assignment loop
    /// are logged and swallowed, so the caller can get a partly filled SharingLinkAcls list.
    /// </summary>
    private MelveVia.Migrate.Migration.Core.ObjectSharingSettings BuildObjectSharingSettings(List<RoleAssignment> roleAssignments, ClientContext ctx, int sharePointId, Guid driveId, string path)
    {
        if (ConfigurationResolver.Configuration.MigrationPlatform != MigrationPlatformExport.WorksiteToDrive)
        {
            return default;
        }

        MelveVia.Migrate.Migration.Core.ObjectSharingSettings objectSharingSettings = default;

        if (ConfigurationResolver.Configuration.IsSharePointSharingEnabled())
        {
            objectSharingSettings = new MelveVia.Migrate.Migration.Core.ObjectSharingSettings();

            // The CSOM sharing settings for path are converted into ObjectSharingInformation
            // first, because each sharing-link ACL built below is given that information.
            var objectSharingSettingsFromClsom = LoadObjectSharingSettings(ctx, path, true, 0);
            objectSharingSettings.ObjectSharingInformation = OneDriveHelper.BuildObjectSharingInformation(objectSharingSettingsFromClsom);

            //get specific user permissions
            objectSharingSettings.SharingLinkAcls = new List<AclItem>();

            logger.Trace("GetObjectSharingSettings: Getting sharing information for SMID: {0} - ODID: {1}", sharePointId, driveId);

            //shared with user
            if (roleAssignments != null)
            {
                try
                {
                    foreach (var sga in roleAssignments)
                    {
                        // Only SharePoint group members count. Individual users and other
                        // principal types in the role assignments are skipped.
                        if (sga.Member == null || sga.Member.PrincipalType != Microsoft.SharePoint.Client.Utilities.PrincipalType.SharePointGroup)
                        {
                            continue;
                        }
                        // Sharing-link groups are recognised by a title containing "SharingLinks"
                        // and a positive member Id; other SharePoint groups produce no ACL.
                        if (sga.Member != null && sga.Member.Id > 0 && !string.IsNullOrEmpty(sga.Member.Title) && sga.Member.Title.Contains("SharingLinks"))
                        {
                            // Group Ids are unique only within a site collection, so a cached
                            // group is reused only when its context URL matches the current one,
                            // compared without regard to case.
                            var spGroup = cachedGroups.FirstOrDefault(dcg => dcg != null && dcg.Id == sga.Member.Id
                                && dcg.Context != null && string.Equals(dcg.Context.Url, ctx.Url, StringComparison.OrdinalIgnoreCase));
                            if (spGroup == null)
                            {
                                // A cache miss loads only Id, Title and Users in one round trip
                                // before the group is cached, so later hits read those same
                                // properties without another query.
                                spGroup = ctx.Web.SiteGroups.GetById(sga.Member.Id);
                                ctx.Load(spGroup,
                                    g => g.Id,
                                    g => g.Title,
                                    g => g.Users);
                                ctx.ExecuteQuery();
                                _ = cachedGroups.Add(spGroup);
                            }
                            //SharingLink_{65c8d837-0ea1-4d7c-b9d4-52790cca4e9d}_View  each user in the group need an ACL
                            var userList = spGroup.Users.Select(c => c.Email).ToList();
                            // The helper is given a list holding just this assignment, and its
                            // first result, or null, is passed on as the sharing role for the ACL.
                            var sharingRoleAssignment = OneDriveHelper.RoleAssignments(new List<RoleAssignment>() { sga }).FirstOrDefault();
                            var aclItem = OneDriveHelper.BuildSharingLinkAcl(ConfigurationResolver.Configuration, spGroup.Title, userList, sharingRoleAssignment, objectSharingSettings.ObjectSharingInformation, false);
                            // A null ACL from the helper is dropped instead of being added to
                            // SharingLinkAcls.
                            if (aclItem != null)
                            {
                                objectSharingSettings.SharingLinkAcls.Add(aclItem);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"GetObjectSharingSettings: Failed getting sharing information for SMID: {sharePointId} - ODID: {driveId}");
                }
            }
            else
            {
                logger.Trace($"GetObjectSharingSettings: No Sharing information found SMID: {sharePointId}");
            }
        }

        // On the enabled path this holds the converted sharing information plus one ACL for each
        // sharing-link group that produced one. It holds default when sharing is disabled.
        return objectSharingSettings;
    }
}
