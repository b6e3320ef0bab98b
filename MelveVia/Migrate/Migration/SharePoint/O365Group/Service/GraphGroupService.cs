/*
 * Checks that a Microsoft 365 group can be found by email on the importing side. It also revokes
 * the owner or member roles recorded in the shared static O365GroupHelper.PermissionsToRemove
 * list. CheckRemoveAdminO365Group decides whether the import side, the export side or both need a
 * cleanup pass. For each such direction it builds a GraphService from a GraphConfigurationResolver
 * and hands it to RemoveAdminO365GroupPermissions. That method walks only the entries of its own
 * direction and drops each one from the shared list once its roles are revoked.
 */
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using MelveVia.Migrate.Migration.SharePoint.Common;
using NLog;
using GraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.GraphConfigurationResolver;
using O365GroupHelper = global::MelveVia.Migrate.Migration.SharePoint.Common.O365GroupHelper;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service;

public partial class GraphGroupService : IGraphGroupService
{
    private readonly Configuration _configuration;
    private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.SharePoint.O365Group.Service.GraphGroupService");

    public GraphGroupService(Configuration configuration)
    {
        _configuration = configuration;
    }

    public void TestO365Group(string o365GroupEmail, string domain)
    {
        // Group lookup always goes through the importing-direction Graph settings, and the check
        // itself is left to O365GroupHelper.IsValidGroup, whose return value is not used here.
        var resolver = new GraphConfigurationResolver(_configuration, Direction.Importing);
        var service = new GraphService(resolver);
        var group = service.Groups.GetInternalGroupByEmail(o365GroupEmail, domain);
        O365GroupHelper.IsValidGroup(group, o365GroupEmail);
    }

    public void CheckRemoveAdminO365Group(UserConfiguration userConfiguration)
    {
        // Nothing was granted, so no Graph client is built for either direction.
        if (O365GroupHelper.PermissionsToRemove.Count == 0)
            return;

        // This only decides whether the import client is created; RemoveAdminO365GroupPermissions
        // still processes just the entries whose IsExport is false, so a pass with none of them
        // makes no Graph calls.
        var hasImportPermissionsToRevoke = !string.IsNullOrEmpty(_configuration.MicrosoftGraphClientId)
                                           && userConfiguration.ObjectType == UserType.TeamChannel
                                           || userConfiguration.ObjectType == UserType.TeamChannelSite
                                           || O365GroupHelper.PermissionsToRemove.Any(g => !g.IsExport);
        if (hasImportPermissionsToRevoke)
        {
            var resolverImport = new GraphConfigurationResolver(_configuration, Direction.Importing);
            var serviceImport = new GraphService(resolverImport);
            RemoveAdminO365GroupPermissions(serviceImport, false);
        }

        var hasExportPermissionsToRevoke = !string.IsNullOrEmpty(_configuration.MicrosoftGraphClientIdExport)
                                           && userConfiguration.ExportObjectType == UserType.TeamChannel 
                                           || userConfiguration.ExportObjectType == UserType.TeamChannelSite
                                           || O365GroupHelper.PermissionsToRemove.Any(g => g.IsExport);
        if (hasExportPermissionsToRevoke)
        {
            var resolverExport = new GraphConfigurationResolver(_configuration, Direction.Exporting);
            var serviceExport = new GraphService(resolverExport);
            RemoveAdminO365GroupPermissions(serviceExport, true);
        }
    }

    /// <summary>
    /// Takes back the roles this process granted on one side: "owner" entries leave the owners,
    /// any other role the members; each revoked entry leaves PermissionsToRemove.
    /// </summary>
    private static void RemoveAdminO365GroupPermissions(IGraphService service, bool isExport)
    {
        // ToList takes a snapshot so that removing entries from PermissionsToRemove further down
        // does not change the sequence being iterated.
        foreach (var cleanup in O365GroupHelper.PermissionsToRemove.Where(p => p.IsExport == isExport).ToList())
        {
            foreach (var permission in cleanup.PermissionsAdded)
            {
                if (permission == "owner")
                {
                    // Note the argument order: RemoveGroupOwner takes the user id first, while
                    // RemoveGroupMember below takes the group id first.
                    service.Groups.RemoveGroupOwner(cleanup.ActiveDirectoryUserId, cleanup.GroupId);
                }
                else
                {
                    service.Groups.RemoveGroupMember(cleanup.GroupId, cleanup.ActiveDirectoryUserId);
                }

                Logger.Info("Removed {role} rights of {email} from group {group}", permission, cleanup.Email, cleanup.GroupId);
            }

            // An entry leaves the shared list only after all of its roles were revoked; if a Graph
            // call throws, the entry stays there.
            O365GroupHelper.PermissionsToRemove.Remove(cleanup);
        }
    }
}
