using System;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;
using Xunit;

namespace MelveVia.Tests.Engine
{
    // Paths of migrated folders: how they are split and measured, and the scan check that flags a
    // folder whose path below the root comes out as "files" (the name of the root folder).
    public class PathRulesTests
    {
        [Fact]
        public void Paths_split_into_parent_and_last_segment_and_count_their_depth()
        {
            PathHelper.GetPathParts("a/b/c", out string parent, out string last);
            Assert.Equal(("a/b", "c"), (parent, last));
            PathHelper.GetPathParts("/a", out parent, out last);
            Assert.Equal(("", "a"), (parent, last));
            PathHelper.GetPathParts("a", out parent, out last);
            Assert.Equal(("a", null), (parent, last));

            PathHelper.GetParentPathTrimmed("/a/b/c/", out parent);
            Assert.Equal("a/b", parent);
            PathHelper.GetParentPathTrimmed("a", out parent);
            Assert.Equal(string.Empty, parent);

            Assert.Equal(2, PathHelper.GetFolderDepth("dir/sub/"));
            Assert.Equal(0, PathHelper.GetFolderDepth("/"));
            Assert.Equal(new[] { "a", "b" }, PathHelper.GetPathSegments("/a//b/"));
        }

        [Fact]
        public void Long_file_names_that_truncate_alike_get_destinations_of_their_own_that_they_keep()
        {
            var configuration = new Configuration { ApplicationName = Guid.NewGuid().ToString() };
            FolderStructure.CreateRequiredFolders(configuration, true);
            var truncator = new PathTruncator(configuration, "ann") { MaxPathPart = 21 };
            try
            {
                // The name keeps what fits the 20 characters together with "..." and the extension.
                Assert.Equal("docs/quarterly-rep....txt", truncator.Truncate("docs/quarterly-report-for-a.txt", false));
                Assert.Equal("docs/quarterly-rep.~1.txt", truncator.Truncate("docs/quarterly-report-for-b.txt", false));
                Assert.Equal("docs/quarterly-rep.~2.txt", truncator.Truncate("docs/quarterly-report-for-c.txt", false));
                Assert.Equal("docs/quarterly-rep.~1.txt", truncator.Truncate("docs/quarterly-report-for-b.txt", false));
            }
            finally
            {
                truncator.Dispose();
            }
        }

        private static ReportItemBase Folder(EnvironmentScanReportType type, string root, string path, bool isFolder = true)
        {
            return new ReportItemBase(type) { IsFolder = isFolder, RootFolder = root, Path = path, ItemName = path };
        }

        [Fact]
        public void A_folder_named_files_below_the_root_is_flagged_unless_the_root_is_itself_files()
        {
            var validator = new PathScanItemValidator(null);

            // A mailbox folder (no root folder) and a library folder right below the root.
            Assert.Contains(validator.Validate(Folder(EnvironmentScanReportType.Exchange, null, "Files")), l => l.State == LimitationState.Naming);
            Assert.Contains(validator.Validate(Folder(EnvironmentScanReportType.SharePoint, @"sites\x\Documents", "sites/x/Documents/files")),
                l => l.State == LimitationState.Naming);

            // A root folder that is itself "files" may hold a "files" folder; deeper folders and
            // files are not checked.
            Assert.Empty(validator.Validate(Folder(EnvironmentScanReportType.SharePoint, "sites/x/files", "sites/x/files/files")));
            Assert.Empty(validator.Validate(Folder(EnvironmentScanReportType.SharePoint, "sites/x/Documents", "sites/x/Documents/a/files")));
            Assert.Empty(validator.Validate(Folder(EnvironmentScanReportType.Exchange, null, "files", isFolder: false)));
        }
    }
}
