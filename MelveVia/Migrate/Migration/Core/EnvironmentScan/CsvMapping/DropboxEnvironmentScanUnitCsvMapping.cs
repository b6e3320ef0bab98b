/*
 * Extends the shared scan-unit column layout with thirteen Dropbox columns: team-folder flags,
 * editor and viewer lists for users, groups and invitees, limited-access fields, counts and the
 * restriction type. Because base() runs first, ColumnIndex starts here at 15 and these columns
 * fill positions 15 through 27.
 */
using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

public class DropboxEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<DropboxEnvironmentScanUnit> {
    public DropboxEnvironmentScanUnitCsvMapping() : base() {
        // IsTeamFolder takes index 15, and each following line takes the next number.
        Map(x => x.IsTeamFolder).Name(nameof(DropboxEnvironmentScanUnit.IsTeamFolder)).Index(ColumnIndex++);
        Map(x => x.InsideTeamFolder).Name(nameof(DropboxEnvironmentScanUnit.InsideTeamFolder)).Index(ColumnIndex++);
        Map(x => x.UsersEditor).Name(nameof(DropboxEnvironmentScanUnit.UsersEditor)).Index(ColumnIndex++);
        Map(x => x.UsersViewer).Name(nameof(DropboxEnvironmentScanUnit.UsersViewer)).Index(ColumnIndex++);
        Map(x => x.GroupsEditor).Name(nameof(DropboxEnvironmentScanUnit.GroupsEditor)).Index(ColumnIndex++);
        Map(x => x.GroupsViewer).Name(nameof(DropboxEnvironmentScanUnit.GroupsViewer)).Index(ColumnIndex++);
        Map(x => x.InviteesEditor).Name(nameof(DropboxEnvironmentScanUnit.InviteesEditor)).Index(ColumnIndex++);
        Map(x => x.InviteesViewer).Name(nameof(DropboxEnvironmentScanUnit.InviteesViewer)).Index(ColumnIndex++);
        // RequiresLimitedAccess sits at 23 here but at 22 in the Box layout, so fields with the
        // same name do not share a position across the two record types.
        Map(x => x.RequiresLimitedAccess).Name(nameof(DropboxEnvironmentScanUnit.RequiresLimitedAccess)).Index(ColumnIndex++);
        Map(x => x.LimitedAccessReason).Name(nameof(DropboxEnvironmentScanUnit.LimitedAccessReason)).Index(ColumnIndex++);
        Map(x => x.RemovedMembersCount).Name(nameof(DropboxEnvironmentScanUnit.RemovedMembersCount)).Index(ColumnIndex++);
        Map(x => x.DowngradedRolesCount).Name(nameof(DropboxEnvironmentScanUnit.DowngradedRolesCount)).Index(ColumnIndex++);
        Map(x => x.RestrictionType).Name(nameof(DropboxEnvironmentScanUnit.RestrictionType)).Index(ColumnIndex++);
    }
}
