/*
 * Declares four settable string properties that describe one exported team site. CA1716, the
 * warning about identifiers that match keywords, is disabled from here on.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
#pragma warning disable CA1716
public interface ISharePointTeamSiteExport
{
    string UserImportName { get; set; }
    string ServerRelativeUrl { get; set; }
    string SiteUrl { get; set; }
    string Name { get; set; }
}
