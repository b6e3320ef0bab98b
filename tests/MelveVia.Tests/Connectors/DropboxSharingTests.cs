/*
 * Builds a small Dropbox team as folders and text files on disk and runs the reader's environment
 * scan against it. The first test checks several results of the scan. Folders and files carry
 * their users, groups and invitees with the exporter's access tags, and a no_inherit line turns
 * off inheritance. A file inside a shared folder points at that folder instead of having members
 * of its own. The second test wraps the SDK service in a proxy whose member listing throws an HTTP
 * 503, and it expects the scan to throw.
 */
using System;
using System.IO;
using System.Linq;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Dropbox;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Services;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // The Dropbox source's scan with permissions, as the exporter reads who a member's folders and
    // files are shared with, against a team kept in a local folder (the stand-in's store) whose
    // sharing file records the grants.
    public class DropboxSharingTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own temp folder, and Dispose removes it with its contents. xUnit
        /// makes a new instance for each test, so tests never share a team.
        /// </summary>
        private readonly string _team = Directory.CreateTempSubdirectory("dropbox-team-").FullName;

        public void Dispose() => Directory.Delete(_team, true);

        [Fact]
        public void A_members_shared_folder_and_file_are_read_with_their_users_groups_and_invitees()
        {
            // Each member's root is members/<email>, and Projects is a folder in alice's root.
            Directory.CreateDirectory(Path.Combine(_team, "members", "alice@contoso.com", "Projects"));
            Directory.CreateDirectory(Path.Combine(_team, "members", "bob@contoso.com"));
            Directory.CreateDirectory(Path.Combine(_team, "members", "carol@contoso.com"));
            Directory.CreateDirectory(Path.Combine(_team, "groups"));
            File.WriteAllText(Path.Combine(_team, "members", "alice@contoso.com", "Projects", "plan.txt"), "plan");
            File.WriteAllText(Path.Combine(_team, "members", "alice@contoso.com", "budget.txt"), "budget");
            // team-admins lists one email per line. carol is also the admin named in the
            // configuration.
            File.WriteAllText(Path.Combine(_team, "team-admins"), "carol@contoso.com\n");
            // The group file lists its members one per line, which gives the MemberCount of 2
            // checked below.
            File.WriteAllText(Path.Combine(_team, "groups", "Sales"), "bob@contoso.com\ncarol@contoso.com\n");
            File.WriteAllLines(Path.Combine(_team, "sharing"), new[]
            {
                "members/alice@contoso.com/Projects\teditor\tbob@contoso.com",
                "members/alice@contoso.com/Projects\tviewer\tgroup:Sales",
                "members/alice@contoso.com/Projects\tviewer\tpartner@fabrikam.com",
                "members/alice@contoso.com/Projects\tno_inherit",
                "members/alice@contoso.com/budget.txt\tviewer\tcarol@contoso.com",
            });

            var configuration = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.DropboxImport,
                DropboxAdminEmailExport = "carol@contoso.com",
                DropboxDomain = "contoso.com",
                DropboxTeamMemberFileAccessTokenExport = _team,
                DropboxAuthorisationCodeExport = string.Empty,
                DropboxTimeoutExport = 100000,
            };
            // The scanned member is alice, with the user type SharedDrive.
            var args = new DropboxServiceInitArgs(configuration, "alice@contoso.com", new RepositoryFactoryPostgre(), UserType.SharedDrive);
            var reader = new DropboxServiceReader(args);
            reader.SetUp(args);

            // The empty path with recursive set to true lists the member's whole tree.
            var scan = reader.EnvironmentScan(new ListFolderArg(string.Empty, true), true);

            // The access names are the exporter's own (hidden strings), as DropboxHelper gives them.
            string owner = Tag(AccessLevel.Owner), editor = Tag(AccessLevel.Editor), viewer = Tag(AccessLevel.Viewer);
            // Paths are lower case and start at the member's root, so the folder appears as
            // /projects.
            var projects = Assert.Single(scan.Folders, f => f.Entry.PathLower == "/projects").Entry;
            // alice is listed as owner although no sharing line names her, and bob is editor from
            // his line. The users are sorted so the check does not depend on the order the reader
            // returns them in.
            Assert.Equal(new[] { "alice@contoso.com " + owner, "bob@contoso.com " + editor },
                projects.Users.Select(u => u.User.MemberEmail + " " + u.AccessType.Tag).OrderBy(u => u));
            var sales = Assert.Single(projects.Groups);
            Assert.Equal(("Sales", 2, viewer), (sales.Group.GroupName, sales.Group.MemberCount, sales.AccessType.Tag));
            Assert.Equal("partner@fabrikam.com", Assert.Single(projects.Invitees).Invitee.Email);
            // The no_inherit line is what makes IsInherit false.
            Assert.False(reader.GetFolderMetadata(projects.SharingInfo.SharedFolderId).IsInherit);
            // The members are compared in the order the group file lists them.
            Assert.Equal(new[] { "bob@contoso.com", "carol@contoso.com" },
                reader.GetGroupMembers(sales.Group.GroupId).Members.Select(m => m.Profile.Email));

            // The file in the shared folder is the folder's; the one shared alone has members of its own.
            var plan = Assert.Single(scan.Files, f => f.PathLower == "/projects/plan.txt");
            // plan.txt is shared only through Projects. It has no members of its own, and its
            // parent shared folder id is the folder's id.
            Assert.False(plan.HasExplicitSharedMembers);
            Assert.Equal(projects.SharingInfo.SharedFolderId, plan.SharingInfo.ParentSharedFolderId);
            var budget = Assert.Single(scan.Files, f => f.PathLower == "/budget.txt");
            // budget.txt has its own sharing line, so it carries explicit members, among them
            // carol as viewer.
            Assert.True(budget.HasExplicitSharedMembers);
            Assert.Contains(budget.Users, u => u.User.MemberEmail == "carol@contoso.com" && u.AccessType.Tag == viewer);
        }

        [Fact]
        public void A_scan_whose_member_lookup_for_a_shared_folder_fails_fails_instead_of_leaving_the_folder_out()
        {
            Directory.CreateDirectory(Path.Combine(_team, "members", "alice@contoso.com", "Projects"));
            Directory.CreateDirectory(Path.Combine(_team, "members", "bob@contoso.com"));
            File.WriteAllText(Path.Combine(_team, "members", "alice@contoso.com", "budget.txt"), "budget");
            // Here bob is both the listed team admin and the configured admin.
            File.WriteAllText(Path.Combine(_team, "team-admins"), "bob@contoso.com\n");
            File.WriteAllText(Path.Combine(_team, "sharing"), "members/alice@contoso.com/Projects\teditor\tbob@contoso.com\n");
            var configuration = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.DropboxImport,
                DropboxAdminEmailExport = "bob@contoso.com",
                DropboxDomain = "contoso.com",
                DropboxTeamMemberFileAccessTokenExport = _team,
                DropboxAuthorisationCodeExport = string.Empty,
                DropboxTimeoutExport = 100000,
                ApplicationName = Guid.NewGuid().ToString(),
            };
            // The batch's folders, where its token cache is kept.
            FolderStructure.CreateRequiredFolders(configuration, true);
            var args = new DropboxServiceInitArgs(configuration, "alice@contoso.com", new RepositoryFactoryPostgre(), UserType.SharedDrive);
            // Dropbox's service, whose member listing of the shared folder fails (it is unavailable).
            var sdk = new DropboxServiceFactory().CreateDropboxSdkService(args);
            // The proxy forwards every call to the real SDK service except ListFolderMembers,
            // which throws an HttpException with status 503.
            var failing = MelveVia.Tests.Storage.BackupRestoreTests.Proxy<IDropboxSdkService>.Create((method, a) =>
            {
                if (method.Name == nameof(IDropboxSdkService.ListFolderMembers)) throw new global::Dropbox.Api.HttpException(503);
                // Unwrapping TargetInvocationException means the reader sees the SDK's own
                // exceptions, as it would without the proxy.
                try { return method.Invoke(sdk, a); }
                catch (System.Reflection.TargetInvocationException e) { throw e.InnerException!; }
            });
            // The reader is given the proxy as its SDK service.
            var reader = new DropboxServiceReader(args, failing);
            reader.SetUp(args);

            // The scan has to throw DropboxExporterException rather than return without the shared
            // folder.
            Assert.Throws<DropboxExporterException>(() => reader.EnvironmentScan(new ListFolderArg(string.Empty, true), true));
        }

        /// <summary>
        /// The expected tags come from DropboxHelper, so the test uses whatever name it gives each
        /// AccessLevel.
        /// </summary>
        private static string Tag(AccessLevel access) => DropboxHelper.GetScopeFromAccessLevel(access);
    }
}
