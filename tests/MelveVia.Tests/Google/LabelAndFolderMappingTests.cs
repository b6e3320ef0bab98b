/*
 * Tests the Google migration rules. GmailReservedFolderService recognises system label names in
 * any case, and LabelNameValidator bounds label length. GoogleTakeoutHelper lists Drive folders
 * from zip entry paths, and GoogleTakeoutManifestHelper builds the folder tree from
 * archive_browser.html. Two private rules of GoogleDriveImporter, owner resolution and Shared
 * Drive member checks, are reached through reflection on an instance built without its
 * constructor, with only the fields those rules read set by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using MelveVia.Migrate.Migration.Core;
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
            // "CHAT" is not among the reserved names, and 13 names are reserved in all.
            Assert.Equal(13, service.GetReservedFolders().Count);
        }

        [Fact]
        public void Label_names_may_have_up_to_225_characters()
        {
            // 225 characters passes with a null result, 226 gives a message that names the length,
            // and an empty name is rejected too.
            Assert.Null(LabelNameValidator.ValidateLength(new string('a', 225)));
            Assert.Contains("226", LabelNameValidator.ValidateLength(new string('a', 226)));
            Assert.NotNull(LabelNameValidator.ValidateLength(""));
        }

        [Fact]
        public void Drive_folders_of_a_Takeout_zip_are_every_ancestor_of_its_files()
        {
            // Only entries under "Takeout/Drive/" count, and a folder is every ancestor of such a
            // file: "A/B/c.txt" gives "A" and "A/B", while root.txt gives none. The mail entry
            // makes ZipContainsMailFiles true.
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
            // Folders are extracted-folder-name buttons, each followed by an extracted-child block
            // that holds its contents. File names appear in extracted-file-name or
            // takeout-resource-link spans.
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
            // The files only lengthen paths; they add no folders.
            Assert.Equal(new[] { "Projects", "Projects/2024" }, GoogleTakeoutManifestHelper.GetAllFolders(root));
            var longest = GoogleTakeoutManifestHelper.GetLongestPathLength(root);
            // "Projects/2024/quarter-one.xlsx" is the deepest file path at 30 characters, and
            // Item1 is that length.
            Assert.Equal("Projects/2024/quarter-one.xlsx", longest.Item2);
            Assert.Equal(longest.Item2.Length, longest.Item1);
        }

        [Fact]
        public void A_manifest_without_a_Drive_section_gives_no_tree()
        {
            // Without a service-details-DRIVE section the parser gives null instead of an empty
            // tree.
            Assert.Null(GoogleTakeoutManifestHelper.ParseTakeoutManifest(
                new MemoryStream(Encoding.UTF8.GetBytes("<html><body><div id=\"service-details-MAIL\"></div></body></html>"))));
        }

        // Drive items: who owns an item at the destination, and which Shared Drive members are added.
        // The importer's constructor opens its Sqlite cache and the destination's services: the
        // rules are called on an importer holding only the fields they read.
        private static object DriveImporter(bool allowAlternateUser, params string[] destinationUsers)
        {
            var configuration = new Configuration { GMailDomain = "dest.example", ImportGoogleAllowAlternateUser = allowAlternateUser };
            // throwOnError makes a missing type fail here instead of leaving a null to fail later.
            var type = typeof(GMailImportMonitor).Assembly.GetType("MelveVia.Migrate.Migration.Google.GoogleDriveImporter", true);
            // No constructor runs, so every field stays at its default unless it is set below.
            var importer = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            // The null-conditional call skips a field that this type does not declare.
            void Set(string name, object value) =>
                type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)?.SetValue(importer, value);
            // _configuration is set through BaseType because GetField does not return a base
            // class's private fields.
            type.BaseType.GetField("_configuration", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(importer, configuration);
            Set("_googleDriveUserAddress", "erin@dest.example");
            // Destination users and groups are matched without regard to case.
            Set("_destinationUsers", destinationUsers.ToDictionary(u => u, u => u, StringComparer.OrdinalIgnoreCase));
            Set("_destinationGroups", new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "team@dest.example" });
            return importer;
        }

        /// <summary>
        /// MethodInfo.Invoke writes out and ref results back into the arguments array, which is how
        /// the test below reads the member check's message.
        /// </summary>
        private static T Call<T>(object importer, string name, object[] arguments) =>
            (T)importer.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(importer, arguments);

        [Fact]
        public void A_Drive_item_keeps_its_known_owner_and_an_unknown_one_falls_back_to_the_importing_account_for_folders_or_when_allowed()
        {
            // dan is a destination user. With no second address he keeps the item, a given second
            // address "ann" replaces him, and with the third argument true erin's account is used
            // instead. A document without an owner, or an importer that allows alternate users but
            // knows no users, also falls back to erin.
            var importer = DriveImporter(false, "dan@dest.example");
            var document = new InternalDocument { OwnerEmail = "dan@dest.example" };

            Assert.Equal("dan@dest.example", Call<string>(importer, "ResolveNewOwnerEmail", new object[] { document, null, false }));
            Assert.Equal("ann@dest.example", Call<string>(importer, "ResolveNewOwnerEmail", new object[] { document, "ann@dest.example", false }));
            Assert.Equal("erin@dest.example", Call<string>(importer, "ResolveNewOwnerEmail", new object[] { document, "ann@dest.example", true }));
            Assert.Equal("erin@dest.example", Call<string>(importer, "ResolveNewOwnerEmail", new object[] { new InternalDocument(), null, false }));
            Assert.Equal("erin@dest.example", Call<string>(DriveImporter(true), "ResolveNewOwnerEmail", new object[] { document, null, false }));
        }

        [Theory]
        [InlineData("not-an-address", "user", false, false)]
        [InlineData("team@dest.example", "group", false, true)]
        [InlineData("other@dest.example", "group", true, false)]
        [InlineData("ann@dest.example", "user", false, false)]
        [InlineData("ann@dest.example", "user", true, true)]
        public void Shared_Drive_members_must_be_valid_and_exist_at_the_destination_unless_unmapped_users_are_allowed(string email, string type, bool allowUnmapped, bool added)
        {
            // Slot 2 is filled by the method. A rejected member gets text there and an accepted
            // one leaves it empty. The importer knows no users, so "ann" passes only when unmapped
            // users are allowed, and an unknown group fails even then.
            var arguments = new object[] { email, type, null, allowUnmapped };
            Assert.Equal(added, Call<bool>(DriveImporter(false), "ValidateSharedDriveMember", arguments));
            Assert.Equal(added, string.IsNullOrEmpty((string)arguments[2]));
        }

        /// <summary>
        /// Each entry's content is its own name in ASCII. IsStreamOwner false keeps the buffer open
        /// after the output stream writes the central directory on disposal, and the position is
        /// rewound so that ZipFile reads from the start.
        /// </summary>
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
