/*
 * Checks how TeamsToGoogleChatConverter turns a Teams channel message into a single Google Chat
 * text, and which settings a permission-only space update puts in its mask. Convert wraps a body
 * and its mentions into an InternalChatMessage and formats it with no attachment records and a
 * default Configuration. The full test adds a subject and one attachment record. The markup
 * validator and the space permission helper are checked on their own.
 */
using System.Collections.Generic;
using Google.Apis.HangoutsChat.v1.Data;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using Xunit;
using InternalChatMessage = MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;

namespace MelveVia.Tests.Google
{
    // A Teams channel message becomes a Google Chat text: subject in bold, HTML to Chat markup,
    // mentions as <users/ID> where the user is known, and the uploaded attachments' links below.
    public class ChatMessageConversionTests
    {
        /// <summary>
        /// The Id matches the id of an at tag in the body, and the mentioned user's Id is the email
        /// that is looked up in the user map.
        /// </summary>
        private static ChannelMessage.Mention MentionOf(int id, string email) => new()
        {
            Id = id,
            Mentioned = new ChannelMessage.Mentioned { User = new ChannelMessage.User { Id = email } },
        };

        /// <summary>
        /// users maps a source email to the destination Chat user id that appears in the text as
        /// &lt;users/ID&gt;.
        /// </summary>
        private static string Convert(string body, Dictionary<string, string> users, params ChannelMessage.Mention[] mentions)
        {
            var message = new InternalChatMessage { Body = body, Mentions = new List<ChannelMessage.Mention>(mentions) };
            return TeamsToGoogleChatConverter.FormatTeamsChannelMessage(message, new List<InternalDocumentRecord>(), users, new Configuration());
        }

        [Fact]
        public void A_Teams_message_becomes_Chat_markup_with_its_mentions_and_attachment_links()
        {
            var message = new InternalChatMessage
            {
                Subject = "Release <b>plan</b>",
                Body = "<p>Hi <at id=\"0\">Ann Lee</at>, see <b>this</b> <a href=\"https://example.test/x\">doc</a></p><attachment id=\"att1\"></attachment>",
                Mentions = new List<ChannelMessage.Mention> { MentionOf(0, "ann@contoso.test") },
            };
            // The record's SourceId matches the attachment tag's id in the body, and its
            // DestinationLocation is the link listed under the attachments heading.
            var records = new List<InternalDocumentRecord> { new() { SourceId = "att1", DestinationLocation = "https://drive.test/file/1" } };

            var text = TeamsToGoogleChatConverter.FormatTeamsChannelMessage(message, records,
                new Dictionary<string, string> { ["ann@contoso.test"] = "111" }, new Configuration());

            // Line endings are normalised so the comparison holds whatever newline the converter
            // writes. The subject loses its HTML tags and is set in bold, b becomes asterisks, and
            // a link becomes <url|text>.
            Assert.Equal("📝 *Release plan*\n\nHi <users/111>, see *this* <https://example.test/x|doc>\n\n📎 *Attachments:*\nhttps://drive.test/file/1",
                text.Replace("\r\n", "\n"));
        }

        [Fact]
        public void An_unknown_mention_falls_back_to_a_user_named_like_it_else_to_plain_text()
        {
            var users = new Dictionary<string, string> { ["bob.roe@contoso.test"] = "222" };

            // The mention's email is not in the map, but a mapped user named like the displayed
            // text is found. In the second case no mapped user matches, so the display text stays
            // as plain words.
            Assert.Equal("Hi <users/222>", Convert("<p>Hi <at id=\"0\">Bob Roe</at></p>", users, MentionOf(0, "robert@old.test")));
            Assert.Equal("Hi Zed Doe", Convert("<p>Hi <at id=\"0\">Zed Doe</at></p>", users, MentionOf(0, "zed@old.test")));
        }

        [Fact]
        public void A_one_row_table_and_a_second_mention_of_the_same_user_keep_their_text()
        {
            var users = new Dictionary<string, string> { ["ann@contoso.test"] = "111" };

            // A table with a single row is flattened into its cells, joined by bullets and set in
            // bold.
            Assert.Equal("*a • b • c • d • e*", Convert("<table><tr><td>a</td><td>b</td><td>c</td><td>d</td><td>e</td></tr></table>", users));
            // Two mentions of the same user, with different ids, each become their own <users/ID>
            // and neither is dropped.
            Assert.Equal("<users/111> and <users/111>", Convert("<p><at id=\"0\">Ann</at> and <at id=\"1\">Ann</at></p>", users,
                MentionOf(0, "ann@contoso.test"), MentionOf(1, "ann@contoso.test")));
        }

        [Theory]
        [InlineData("*bold* and _it_", true)]
        [InlineData("*bold and _it_", false)]
        [InlineData("```a * b```", true)]
        [InlineData("", true)]
        public void Chat_markup_is_valid_only_when_its_markers_pair_up_outside_code_blocks(string text, bool valid)
        {
            // An unpaired asterisk or underscore makes the text invalid; markers inside
            // triple-backtick blocks are not counted, and empty text counts as valid.
            Assert.Equal(valid, TeamsToGoogleChatConverter.ValidateGoogleChatFormat(text));
        }

        // An announcement space sets four permissions and leaves the collaboration-only ones
        // unset; only the set ones that differ from the existing space go into the update mask.
        [Fact]
        public void A_permission_update_masks_only_the_changed_settings_its_space_type_sets()
        {
            // Wanted settings allow managers and, apart from ReplyMessages, deny members; the
            // current ones allow both, so every wanted setting but ReplyMessages differs.
            InternalSpace.InternalPermissionSetting Setting(bool members) => new() { ManagersAllowed = true, MembersAllowed = members };
            PermissionSetting Current() => new() { ManagersAllowed = true, MembersAllowed = true };
            var wanted = new InternalSpace.InternalPermissionSettings
            {
                ManageMembersAndGroups = Setting(false), ModifySpaceDetails = Setting(false), ToggleHistory = Setting(false),
                UseAtMentionAll = Setting(false), ManageApps = Setting(false), ManageWebhooks = Setting(false),
                ReplyMessages = Setting(true), PostMessages = Setting(false),
            };
            var current = new PermissionSettings
            {
                ManageMembersAndGroups = Current(), ModifySpaceDetails = Current(), ToggleHistory = Current(),
                UseAtMentionAll = Current(), ManageApps = Current(), ManageWebhooks = Current(), ReplyMessages = Current(),
            };

            // Six wanted settings differ from the current ones, yet the mask lists only three of
            // them in a fixed order. ReplyMessages equals its current value, and PostMessages has
            // no current value at all; neither of these two is in the mask either.
            var update = GoogleChatSpacePermissionHelper.CreatePermissionOnlyUpdateSpace(wanted, "spaces/AAA", current);

            Assert.Equal("permissionSettings.manageMembersAndGroups,permissionSettings.modifySpaceDetails,permissionSettings.toggleHistory",
                update.UpdateMaskString);
        }
    }
}
