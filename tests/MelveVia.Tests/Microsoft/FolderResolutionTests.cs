/*
 * Checks which source folders are carried over and as what. GmailWellKnownFolderFilter decides
 * which well-known folders go to Gmail, and for each case here its reason is null exactly when the
 * folder is exported. ExchangeScanFolder derives its Class from the folder's FolderClass string.
 * ToBasicFolderType keeps only the main mail folder kinds and collapses the rest to Other.
 */
using Independentsoft.Exchange;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using Xunit;
using WellKnownFolderType = MelveVia.Migrate.Migration.Core.Enums.MsGraphEnumUtil.WellKnownFolderType;

namespace MelveVia.Tests.Microsoft
{
    // Which source folders are carried over, and as what kind of folder.
    public class FolderResolutionTests
    {
        /// <summary>
        /// Inbox, Sent Items and Archive go to Gmail; outbox, sync, conflict, search and recovery
        /// folders do not.
        /// </summary>
        [Theory]
        [InlineData(WellKnownFolderType.Inbox, true)]
        [InlineData(WellKnownFolderType.SentItems, true)]
        [InlineData(WellKnownFolderType.Archive, true)]
        [InlineData(WellKnownFolderType.Outbox, false)]
        [InlineData(WellKnownFolderType.SyncIssues, false)]
        [InlineData(WellKnownFolderType.Conflicts, false)]
        [InlineData(WellKnownFolderType.SearchFolders, false)]
        [InlineData(WellKnownFolderType.RecoverableItemsDeletions, false)]
        public void Only_folders_holding_real_mail_go_to_Gmail(WellKnownFolderType folder, bool exported)
        {
            Assert.Equal(exported, GmailWellKnownFolderFilter.ShouldExportToGmail(folder));
            // The two filter methods must agree: an exported folder has no reason, a refused one
            // always has one.
            Assert.Equal(exported, GmailWellKnownFolderFilter.GetUnsupportedReason(folder) == null);
        }

        /// <summary>
        /// Classes match without regard to case, and a subclass like IPF.Appointment.Birthday
        /// counts as its parent. IPF.Note.OutlookHomepage is still Other although it begins with
        /// IPF.Note, and an empty class is Other too.
        /// </summary>
        [Theory]
        [InlineData("IPF.Note", ExchangeFolderClass.Email)]
        [InlineData("ipf.note", ExchangeFolderClass.Email)]
        [InlineData("IPF.Appointment.Birthday", ExchangeFolderClass.Calendar)]
        [InlineData("IPF.Task", ExchangeFolderClass.Task)]
        [InlineData("IPF.Contact", ExchangeFolderClass.Contact)]
        [InlineData("IPF.StickyNote", ExchangeFolderClass.StickyNote)]
        [InlineData("IPF.Note.OutlookHomepage", ExchangeFolderClass.Other)]
        [InlineData("", ExchangeFolderClass.Other)]
        public void An_Exchange_folder_is_classed_by_its_folder_class(string folderClass, ExchangeFolderClass expected)
        {
            // The folder type passed is Other in every case, so only the FolderClass string
            // decides the expected class.
            var folder = new Folder { FolderId = new FolderId("f1"), DisplayName = "Any", FolderClass = folderClass };

            Assert.Equal(expected, new ExchangeScanFolder(folder, ExchangeFolderType.Other).Class);
        }

        /// <summary>
        /// Junk, Archive and PublicFolder have no basic kind of their own and become Other.
        /// </summary>
        [Theory]
        [InlineData(ExchangeFolderType.Inbox, BasicFolderType.Inbox)]
        [InlineData(ExchangeFolderType.SubFolderOfInbox, BasicFolderType.SubFolderOfInbox)]
        [InlineData(ExchangeFolderType.SentItems, BasicFolderType.SentItems)]
        [InlineData(ExchangeFolderType.Drafts, BasicFolderType.Drafts)]
        [InlineData(ExchangeFolderType.SubFolderOfDeletedItems, BasicFolderType.SubFolderOfDeletedItems)]
        [InlineData(ExchangeFolderType.Junk, BasicFolderType.Other)]
        [InlineData(ExchangeFolderType.Archive, BasicFolderType.Other)]
        [InlineData(ExchangeFolderType.PublicFolder, BasicFolderType.Other)]
        public void Only_the_main_mail_folders_keep_their_kind(ExchangeFolderType type, BasicFolderType expected)
        {
            // Only Type is set, so the mapping depends on the type alone.
            Assert.Equal(expected, new ExchangeScanFolder { Type = type }.ToBasicFolderType());
        }
    }
}
