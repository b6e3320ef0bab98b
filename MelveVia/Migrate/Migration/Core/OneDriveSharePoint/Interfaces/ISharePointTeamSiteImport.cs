/*
 * Declares two read-only properties, a sub-site URL and a name, for a team site being imported.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

#pragma warning disable CA1716

public interface ISharePointTeamSiteImport
{
    string SubSiteUrl { get; }
    string Name { get; }
}
