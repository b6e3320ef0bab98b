/*
 * Extends the general group export helper with Microsoft 365 details: the group id, its Teams URL,
 * a nullable flag for whether a drive can be created, a connection test and a URL export.
 */
using System;

using MelveVia.Migrate.Migration.Core.Groups;

using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IO365GroupsExporterHelper : IGroupsExporterHelper
    {
        Guid GroupId { get; }

        string UnifiedGroupMicrosoftTeamUrl { get; }

        bool? CanCreateDrive { get; }

        void TestConnectionGetGroupDetails(string groupName, string domain);

        void ExportGroupUrl(UserConfiguration userConfiguration);
    }
}
