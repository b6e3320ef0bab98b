/*
 * Runs an IMAP folder name through the export's two steps. ImapItemExporter.GetFolderName first
 * applies the configured prefix removal and replacements.
 * FolderNameUtils.GetFolderLocationFromImapName then classifies the result against the
 * special-folder mappings and may rewrite the name. The last test lists folders from a local test
 * server.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Imap;
using MelveVia.Tests.Shared;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // IMAP folders as the destination gets them: the configured prefix and replacements, then the
    // special folder (by the configured or default names) that the top of the path names.
    public class ImapFolderMappingTests
    {
        private static (FolderLocation, string) Map(Configuration configuration, string imapFolder)
        {
            var name = ImapItemExporter.GetFolderName(configuration, imapFolder);
            // name is passed by ref, so the tuple returns it as the lookup left it.
            var location = FolderNameUtils.GetFolderLocationFromImapName(new ImapSpecialFolderService(configuration).GetMappings(), ref name);
            return (location, name);
        }

        [Fact]
        public void Dotted_folders_below_the_inbox_lose_the_prefix_and_map_to_their_special_folder()
        {
            var configuration = new Configuration(false)
            {
                ImapRemovePrefix = "INBOX.",
                ImapReplacementStrings = new List<NameValueStringPair> { new() { Name = ".", Value = "/" } },
            };

            // Both "INBOX." and "inbox." lead to their special folder. An ordinary folder keeps
            // its path with dots turned into slashes and is placed under Other.
            Assert.Equal(FolderLocation.Sent, Map(configuration, "INBOX.Sent").Item1);
            Assert.Equal(FolderLocation.Drafts, Map(configuration, "inbox.Drafts").Item1);
            Assert.Equal((FolderLocation.Other, "Projects/2024"), Map(configuration, "INBOX.Projects.2024"));
        }

        [Fact]
        public void Configured_special_folder_names_replace_the_defaults_and_match_case_sensitively()
        {
            var configuration = new Configuration(false) { ImapSpecialFolderNames = new List<string> { "Brouillons" } };

            // The top path segment decides the location. Configured names replace the defaults, so
            // "Drafts" is no longer special, and Inbox is recognised only as upper-case INBOX.
            Assert.Equal(FolderLocation.Drafts, Map(configuration, "Brouillons/Old").Item1);
            Assert.Equal(FolderLocation.Other, Map(configuration, "Drafts").Item1);
            Assert.Equal(FolderLocation.Other, Map(configuration, "inbox/Work").Item1);
            Assert.Equal(FolderLocation.Inbox, Map(configuration, "INBOX/Work").Item1);
        }

        [Fact]
        public void A_folder_name_the_server_lists_in_quotes_is_read_from_the_listing()
        {
            // The account gets a folder whose name contains a space, which the server lists in
            // quotes.
            using var imap = new DovecotServer(("erin", "erin-pass"));
            imap.Append("erin", "erin-pass", "My Projects");
            var configuration = new Configuration(false)
            {
                ImapServerAddress = "127.0.0.1", ImapServerPort = imap.Port, ImapSSL = false, ImapAuthentication = ImapAuthentication.LoginUser,
            };
            var user = new UserConfiguration(configuration) { ExportName = "erin", Password = "erin-pass" };

            using var exporter = new GenericImapExporter(configuration, user, null, null);
            // The connection test's text must contain the folder name as the listing gives it.
            Assert.Contains("My Projects", exporter.TestConnection());
        }
    }
}
