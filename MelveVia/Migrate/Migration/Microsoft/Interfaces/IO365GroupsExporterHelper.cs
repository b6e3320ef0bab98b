/*
 * Adds Microsoft 365 group details to IGroupsExporterHelper, namely a group id, a team url, a
 * connection test and URL export; CanCreateDrive is nullable, so unknown differs from false.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Groups;
using Microsoft.SharePoint.Client;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;
#nullable disable

public interface IO365GroupsExporterHelper : IGroupsExporterHelper
{
    Guid GroupId { get; }
    string UnifiedGroupMicrosoftTeamUrl { get; }
    bool? CanCreateDrive { get; }
    void TestConnectionGetGroupDetails(string groupName, string domain);
    void ExportGroupUrl(UserConfiguration userConfiguration);
}
