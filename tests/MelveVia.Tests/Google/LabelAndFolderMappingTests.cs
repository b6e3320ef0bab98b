using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Google.Takeout;
using Xunit;

namespace MelveVia.Tests.Google
{
    // Gmail's system labels are not folders of their own, label names have a length limit, and a
    // Takeout export's folders come from its zip paths or from its archive_browser.html manifest.
    public class LabelAndFolderMappingTests
    {
        [Theory]
        [InlineData("INBOX")]
        [InlineData("inbox")]
        [InlineData("Category_Social")]
        [InlineData("DRAFT")]
        public void System_labels_are_reserved_whatever_their_case(string name)
        {
            Assert.True(new GmailReservedFolderService().IsReservedFolderName(name));
        }

        [Fact]
        public void User_labels_are_not_reserved()
        {
            var service = new GmailReservedFolderService();
            Assert.False(service.IsReservedFolderName("Projects/2024"));
            Assert.False(service.IsReservedFolderName("CHAT"));
            Assert.Equal(13, service.GetReservedFolders().Count);
        }

        [Fact]
        public void Label_names_may_have_up_to_225_characters()
        {
            Assert.Null(LabelNameValidator.ValidateLength(new string('a', 225)));
            Assert.Contains("226", LabelNameValidator.ValidateLength(new string('a', 226)));
            Assert.NotNull(LabelNameValidator.ValidateLength(""));
        }

        [Fact]
        public void Drive_folders_of_a_Takeout_zip_are_every_ancestor_of_its_files()
        {
            using var zip = ZipWith("Takeout/Drive/A/B/c.txt", "Takeout/Drive/A/d.txt", "Takeout/Drive/root.txt",
                "Takeout/Mail/All mail.mbox", "takeout/drive/Other/x.txt");

            var folders = GoogleTakeoutHelper.GetFoldersFromZip(zip);

            // The case-sensitive prefix leaves the lower-case entry out.
            Assert.Equal(new[] { "A", "A/B" }, folders.OrderBy(f => f).ToArray());
            Assert.True(GoogleTakeoutHelper.ZipContainsMailFiles(zip));
            Assert.True(GoogleTakeoutHelper.ZipContainsDriveFiles(zip));
        }

        [Fact]
        public void The_manifest_gives_the_Drive_folder_tree_and_its_longest_path()
        {
            const string html = @"<html><body>
<div id=""service-details-DRIVE"">
  <div class=""table-row"">
    <div class=""file-leaf""><span class=""extracted-file-name"">root.txt</span></div>
    <button class=""extracted-folder""><span class=""extracted-folder-name"">Projects</span></button>
    <div class=""extracted-child extracted-file-name"">
      <div class=""file-leaf""><span class=""extracted-file-name"">plan.docx</span></div>
      <button class=""extracted-folder""><span class=""extracted-folder-name"">2024</span></button>
      <div class=""extracted-child extracted-file-name"">
        <div class=""file-leaf""><span class=""takeout-resource-link"">quarter-one.xlsx</span></div>
      </div>
    </div>
  </div>
</div>
</body></html>";

            var root = GoogleTakeoutManifestHelper.ParseTakeoutManifest(new MemoryStream(Encoding.UTF8.GetBytes(html)));

            Assert.NotNull(root);
            Assert.Equal(new[] { "Projects", "Projects/2024" }, GoogleTakeoutManifestHelper.GetAllFolders(root));
            var longest = GoogleTakeoutManifestHelper.GetLongestPathLength(root);
            Assert.Equal("Projects/2024/quarter-one.xlsx", longest.Item2);
            Assert.Equal(longest.Item2.Length, longest.Item1);
        }

        [Fact]
        public void A_manifest_without_a_Drive_section_gives_no_tree()
        {
            Assert.Null(GoogleTakeoutManifestHelper.ParseTakeoutManifest(
                new MemoryStream(Encoding.UTF8.GetBytes("<html><body><div id=\"service-details-MAIL\"></div></body></html>"))));
        }

        internal static ZipFile ZipWith(params string[] names)
        {
            var buffer = new MemoryStream();
            using (var output = new ZipOutputStream(buffer) { IsStreamOwner = false })
            {
                foreach (var name in names)
                {
                    output.PutNextEntry(new ZipEntry(name));
                    var bytes = Encoding.ASCII.GetBytes(name);
                    output.Write(bytes, 0, bytes.Length);
                    output.CloseEntry();
                }
            }

            buffer.Position = 0;
            return new ZipFile(buffer);
        }
    }
}
