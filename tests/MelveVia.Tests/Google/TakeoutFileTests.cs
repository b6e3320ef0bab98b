/*
 * Checks GoogleTakeoutHelper's rules for Takeout exports: stripping the Drive and Mail roots from
 * entry names, choosing which .mbox files are imported as mail, keeping the admin quarantine
 * mailbox out of Drive unless forced, and telling mail from Drive entries in a zip.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Google.Takeout;
using Xunit;

namespace MelveVia.Tests.Google
{
    // A Takeout export arrives as zips: Drive files under Takeout/Drive, mailboxes as .mbox files
    // under Takeout/Mail. Which mailboxes are imported as mail, and what happens to the admin
    // quarantine mailbox, are settings.
    public class TakeoutFileTests
    {
        /// <summary>
        /// Each Takeout/Drive/ segment is removed, a repeated one too, but only in this exact case.
        /// </summary>
        [Theory]
        [InlineData("Takeout/Drive/Projects/plan.docx", "Projects/plan.docx")]
        [InlineData("Takeout/Drive/x/Takeout/Drive/y", "x/y")]
        [InlineData("takeout/drive/a.txt", "takeout/drive/a.txt")]
        public void The_Drive_root_of_Takeout_is_removed_from_file_names(string name, string expected)
        {
            Assert.Equal(expected, GoogleTakeoutHelper.CleanTakeoutDriveFilename(name));
        }

        [Fact]
        public void The_Mail_root_of_Takeout_is_removed_from_mailbox_names()
        {
            Assert.Equal("All mail Including Spam and Trash.mbox",
                GoogleTakeoutHelper.CleanTakeoutMailFilename("Takeout/Mail/All mail Including Spam and Trash.mbox"));
            // A name outside Takeout/Mail/ comes back unchanged.
            Assert.Equal("Other/file.mbox", GoogleTakeoutHelper.CleanTakeoutMailFilename("Other/file.mbox"));
        }

        /// <summary>
        /// The folder part is ignored; the name must start with an included mailbox and end in
        /// .mbox, both ignoring case, so "Sent.mbox" fails the first test and "Inbox.txt" the
        /// second.
        /// </summary>
        [Theory]
        [InlineData("Inbox.mbox", true)]
        [InlineData("user/Takeout/Mail/inbox-archive.MBOX", true)]
        [InlineData("Sent.mbox", false)]
        [InlineData("Inbox.txt", false)]
        public void Mailboxes_are_imported_as_mail_when_their_name_starts_with_an_included_one(string name, bool wanted)
        {
            Assert.Equal(wanted, GoogleTakeoutHelper.IsWantedMboxFile(name, new List<string> { "Inbox" }));
        }

        [Fact]
        public void Without_included_mailboxes_every_mailbox_goes_to_Drive()
        {
            // A null or empty list gives false.
            Assert.False(GoogleTakeoutHelper.IsWantedMboxFile("Inbox.mbox", null));
            Assert.False(GoogleTakeoutHelper.IsWantedMboxFile("Inbox.mbox", new List<string>()));
        }

        [Fact]
        public void The_quarantine_mailbox_is_skipped_unless_it_is_forced()
        {
            // The notes file shares the quarantine prefix but not the .mbox extension, and is
            // expected to be kept.
            var quarantine = new GoogleTakeoutUserBucketFilesManifestItem { FileName = "bucket/user/Admin Quarantine.mbox" };
            var quarantineNotes = new GoogleTakeoutUserBucketFilesManifestItem { FileName = "bucket/user/Admin Quarantine notes.txt" };
            var ordinary = new GoogleTakeoutUserBucketFilesManifestItem { FileName = "bucket/user/takeout-001.zip" };

            // The check ignores case and folders.
            Assert.True(GoogleTakeoutHelper.IsAdminQuarantineMBox("Takeout/Mail/admin quarantine.MBOX"));
            Assert.False(GoogleTakeoutHelper.IsWantedDriveFile(quarantine, false));
            Assert.True(GoogleTakeoutHelper.IsWantedDriveFile(quarantine, true));
            Assert.True(GoogleTakeoutHelper.IsWantedDriveFile(quarantineNotes, false));
            Assert.True(GoogleTakeoutHelper.IsWantedDriveFile(ordinary, false));
            // A null item is refused even when forced.
            Assert.False(GoogleTakeoutHelper.IsWantedDriveFile(null, true));
        }

        [Theory]
        [InlineData("a/b/c.txt", "c.txt")]
        [InlineData("c.txt", "c.txt")]
        [InlineData("", "")]
        public void Only_the_last_path_segment_is_kept(string path, string expected)
        {
            // Everything up to the last slash is dropped; a bare name or an empty string comes
            // back as is.
            Assert.Equal(expected, GoogleTakeoutHelper.CleanAllPaths(path));
        }

        [Fact]
        public void Mbox_and_Drive_entries_are_told_apart_by_their_Takeout_root()
        {
            // ZipWith builds a zip holding only this Drive entry.
            using var zip = LabelAndFolderMappingTests.ZipWith("Takeout/Drive/notes.txt");

            Assert.False(GoogleTakeoutHelper.ZipContainsMailFiles(zip));
            Assert.True(GoogleTakeoutHelper.ZipContainsDriveFiles(zip));
            // The Mail root matches in any case, while an .mbox under the Drive root is not a mail
            // entry.
            Assert.True(GoogleTakeoutHelper.IsMboxEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("takeout/mail/Inbox.MBOX")));
            Assert.False(GoogleTakeoutHelper.IsMboxEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("Takeout/Drive/Inbox.mbox")));
        }
    }
}
