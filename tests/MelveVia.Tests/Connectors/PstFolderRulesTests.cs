/*
 * Calls PstMigrationHelper's static folder and item checks, folder typing and name building, and
 * PurviewStringConvertor's marker removal, each with a small configuration and minimal folder
 * records. The only shared input is the configuration built by Config, whose special-name list
 * decides which display names count as default folders. The name tests pass a FolderInfo for the
 * parent, and the result depends on that parent's Name, SourceName and Type as well as on the
 * folder's own display name. The last test walks one message object through the string convertor
 * and checks every string it reached.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Pst;
using MelveVia.Migrate.Migration.Pst.Wrappers;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // The rules the PST export (034, PstMailExporter and the scan's PstMailDiscoveryService) applies
    // to each folder and item of an archive: which qualify, what type a folder is, and the folder
    // name it is migrated under.
    public class PstFolderRulesTests
    {
        /// <summary>
        /// Folder record for the type and name helpers: Id, ItemCount and HasSubFolders are fixed,
        /// so only the display name and the container class (lowercase "ipm.note" by default)
        /// differ between calls.
        /// </summary>
        private sealed record Wrapper(string DisplayName, string ContainerClass = "ipm.note") : IFolderWrapper
        {
            public long Id => 1;
            public int ItemCount => 0;
            public bool HasSubFolders => false;
        }

        /// <summary>
        /// The three special names sit at fixed positions, and the type tests read them that way:
        /// first is the inbox, second the drafts, third the sent items. includeMissingClass feeds
        /// PstIncludeFolderWithMissingContainerClass, the only setting the folder-validity checks
        /// vary.
        /// </summary>
        private static Configuration Config(bool includeMissingClass = false) => new Configuration(false)
        {
            PstSpecialFolderNames = new List<string> { "Posteingang", "Entwürfe", "Gesendete Elemente" },
            PstExcludedItemTypes = new List<string> { "IPM.Note.Excluded" },
            PstIncludeFolderWithMissingContainerClass = includeMissingClass,
        };

        [Fact]
        public void Folders_and_items_qualify_by_their_mail_class_and_flags()
        {
            var configuration = Config();
            // "IPM.NOTE" passes against the lowercase default, so the container class is compared
            // without regard to case.
            Assert.True(PstMigrationHelper.PstFolderIsValid(configuration, new PstFolder("Inbox", "IPM.NOTE")));
            // A folder class with a suffix after the mail class fails, so folders need the class
            // itself and not a subclass.
            Assert.False(PstMigrationHelper.PstFolderIsValid(configuration, new PstFolder("Inbox", "ipm.note.custom")));
            // An empty display name fails even with a valid class.
            Assert.False(PstMigrationHelper.PstFolderIsValid(configuration, new PstFolder("", "ipm.note")));
            Assert.False(PstMigrationHelper.PstFolderIsValid(configuration, new PstFolder("Old", "")));
            // An empty class passes only once the configuration allows folders with a missing
            // container class.
            Assert.True(PstMigrationHelper.PstFolderIsValid(Config(includeMissingClass: true), new PstFolder("Old", "")));
            // That setting does not admit a folder whose class is present but is not mail.
            Assert.False(PstMigrationHelper.PstFolderIsValid(Config(includeMissingClass: true), new PstFolder("Tasks", "IPF.Task")));

            // Items are the reverse of folders here: a subclass after a dot passes.
            Assert.True(PstMigrationHelper.PstItemIsValid(new PstItem("IPM.Note.Custom", false, false), configuration));
            // A class that only begins with the same letters fails, so the part after the mail
            // class has to start with a dot.
            Assert.False(PstMigrationHelper.PstItemIsValid(new PstItem("IPM.Notes", false, false), configuration));
            // Any class in PstExcludedItemTypes fails even though it is a mail subclass.
            Assert.False(PstMigrationHelper.PstItemIsValid(new PstItem("IPM.Note.Excluded", false, false), configuration));
            // Setting either of the two flags of PstItem is enough to reject an otherwise valid
            // mail item.
            Assert.False(PstMigrationHelper.PstItemIsValid(new PstItem("IPM.Note", true, false), configuration));
            Assert.False(PstMigrationHelper.PstItemIsValid(new PstItem("IPM.Note", false, true), configuration));
            // A null class fails rather than throwing.
            Assert.False(PstMigrationHelper.PstItemIsValid(new PstItem(null, false, false), configuration));
        }

        [Fact]
        public void Top_level_folders_take_their_type_from_the_configured_names_and_children_inherit_it()
        {
            var configuration = Config();
            // With Root as the parent, the type comes from the display name's position in
            // PstSpecialFolderNames.
            Assert.Equal(PstFolderType.InboxMail, PstMigrationHelper.GetFolderType(configuration, new Wrapper("Posteingang"), PstFolderType.Root));
            Assert.Equal(PstFolderType.Draft, PstMigrationHelper.GetFolderType(configuration, new Wrapper("Entwürfe"), PstFolderType.Root));
            Assert.Equal(PstFolderType.SentItems, PstMigrationHelper.GetFolderType(configuration, new Wrapper("Gesendete Elemente"), PstFolderType.Root));
            // Names past the configured list fall back to the English defaults; the match is case-sensitive.
            Assert.Equal(PstFolderType.DeletedItems, PstMigrationHelper.GetFolderType(configuration, new Wrapper("Deleted Items"), PstFolderType.Root));
            // The English name for a position the list covers is not recognised once that position
            // is configured, so "Inbox" becomes a plain personal folder.
            Assert.Equal(PstFolderType.PersonalMail, PstMigrationHelper.GetFolderType(configuration, new Wrapper("Inbox"), PstFolderType.Root));
            Assert.Equal(PstFolderType.PersonalMail, PstMigrationHelper.GetFolderType(configuration, new Wrapper("posteingang"), PstFolderType.Root));

            // Below an inbox the parent decides the type: the same display name that makes a
            // top-level inbox gives InboxMailSub here.
            Assert.Equal(PstFolderType.InboxMailSub, PstMigrationHelper.GetFolderType(configuration, new Wrapper("Posteingang"), PstFolderType.InboxMail));
            // GetChildFolderType keeps Draft for a drafts folder's children, but a Junk parent
            // gives Unknown.
            Assert.Equal(PstFolderType.Draft, PstMigrationHelper.GetChildFolderType(PstFolderType.Draft));
            Assert.Equal(PstFolderType.Unknown, PstMigrationHelper.GetChildFolderType(PstFolderType.Junk));
            // Subfolders of the inbox map to the Inbox location, while personal subfolders map to
            // Generic.
            Assert.Equal(FolderLocation.Inbox, PstMigrationHelper.GetFolderLocationFromType(PstFolderType.InboxMailSub));
            Assert.Equal(FolderLocation.Generic, PstMigrationHelper.GetFolderLocationFromType(PstFolderType.PersonalMailSub));

            // Junk and RSS folders are never migrated.
            Assert.False(PstMigrationHelper.AllowFolderMigration(configuration, "Junk E-Mail", PstFolderType.Junk, PstFolderType.Root));
            Assert.False(PstMigrationHelper.AllowFolderMigration(configuration, "RSS Feeds", PstFolderType.Rss, PstFolderType.Root));
        }

        [Fact]
        public void Folder_names_map_default_folders_to_the_target_defaults_and_prefix_personal_folders()
        {
            var configuration = Config();
            configuration.PrefixPersonalFolders = true;
            // An unnamed root is the plain archive root, and the labelledRoot below adds its Name
            // as a path prefix.
            var root = new FolderInfo { Name = string.Empty, SourceName = string.Empty, Type = PstFolderType.Root };
            var labelledRoot = new FolderInfo { Name = "Archive 2020", SourceName = string.Empty, Type = PstFolderType.Root };

            // Source comparison: the default folders directly under the root lose their name.
            Assert.Equal(string.Empty, PstMigrationHelper.GetFolderNameForSourceComparison(configuration, new Wrapper("Posteingang"), root));
            // A folder that is not a default folder keeps its display name for source comparison.
            Assert.Equal("Projects", PstMigrationHelper.GetFolderNameForSourceComparison(configuration, new Wrapper("Projects"), root));
            // A nested folder is joined to the parent's SourceName, not to its migrated Name, so
            // the "Personal Folders" prefix does not appear.
            Assert.Equal("Projects/2020", PstMigrationHelper.GetFolderNameForSourceComparison(configuration, new Wrapper("2020"),
                new FolderInfo { Name = "Personal Folders/Projects", SourceName = "Projects", Type = PstFolderType.PersonalMail }));

            // Migration name: a personal top-level folder goes under "Personal Folders" (or the label's "Personal").
            Assert.Equal("Personal Folders/Projects", PstMigrationHelper.GetFolderNameForMigraton(configuration, new Wrapper("Projects"), root));
            // With a labelled root the prefix becomes the label, then "Personal", then the folder
            // name.
            Assert.Equal("Archive 2020/Personal/Projects", PstMigrationHelper.GetFolderNameForMigraton(configuration, new Wrapper("Projects"), labelledRoot));
            // A default folder under the root keeps its own display name and gets no prefix.
            Assert.Equal("Posteingang", PstMigrationHelper.GetFolderNameForMigraton(configuration, new Wrapper("Posteingang"), root));
            // A slash in a display name does not make another folder level.
            Assert.Equal("Personal Folders/Q1-Q2", PstMigrationHelper.GetFolderNameForMigraton(configuration, new Wrapper("Q1/Q2"), root));

            // Once prefixing is off, a personal top-level folder migrates under its bare display
            // name.
            configuration.PrefixPersonalFolders = false;
            Assert.Equal("Projects", PstMigrationHelper.GetFolderNameForMigraton(configuration, new Wrapper("Projects"), root));
        }

        [Fact]
        public void Unreadable_marker_strings_are_removed_from_the_whole_message_graph()
        {
            // The marker is placed at the start, middle and end of strings and on its own, so
            // every position gets removed.
            const string marker = "ï¿½";
            // The marker sits in a top-level string, a nested object's string and a list element's
            // string, so one call has to reach all three levels.
            var message = new MessageShape
            {
                Subject = "Re" + marker + ": plan",
                Body = marker,
                Size = 5,
                To = new List<MessageShape.Address> { new() { Name = "Ann" + marker }, new() { Name = "Bob" } },
                From = new MessageShape.Address { Name = marker + "Carl" },
            };

            // The message is changed in place, and the asserts read the same object back.
            PurviewStringConvertor.ConvertMessageStrings(message);

            Assert.Equal("Re: plan", message.Subject);
            // A string made only of the marker becomes null, not an empty string.
            Assert.Null(message.Body);
            Assert.Equal("Ann", message.To[0].Name);
            // An element without the marker comes back unchanged.
            Assert.Equal("Bob", message.To[1].Name);
            Assert.Equal("Carl", message.From.Name);
        }

        /// <summary>
        /// Message type shaped for the convertor: strings at top level, a nested Address, a list of
        /// Address and an int property.
        /// </summary>
        public sealed class MessageShape
        {
            public sealed class Address
            {
                public string Name { get; set; }
            }

            public string Subject { get; set; }
            public string Body { get; set; }
            public int Size { get; set; }
            public List<Address> To { get; set; }
            public Address From { get; set; }
        }
    }
}
