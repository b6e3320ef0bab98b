/*
 * Tests the mail archive parsers by draining each through ReadAll until it writes nothing.
 * MboxoBinaryParser reads one in-memory two-message mbox, once as mboxrd and once as mboxo.
 * EmlBinaryParser reads temporary files and treats a .eml file as one message.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EmailArchive;
using Xunit;

namespace MelveVia.Tests.Engine
{
    // The mail archive export reads an mbox file message by message through these parsers.
    public class MailArchiveParserTests
    {
        /// <summary>
        /// Each message starts at a "From " separator line. The first body holds a line quoted as
        /// "&gt;From", which the two mbox formats treat differently.
        /// </summary>
        private const string Mbox =
            "From alice@xxx Mon Jan  1 00:00:00 2024\n" +
            "Subject: one\n\nbody one\n>From the archive\n" +
            "From bob@xxx Tue Jan  2 00:00:00 2024\n" +
            "Subject: two\n\nbody two\n";

        /// <summary>
        /// An empty output marks the end, so a message with no bytes would also stop the loop. Each
        /// call gets a fresh stream, so the texts do not run together.
        /// </summary>
        private static List<(string Text, string Id)> ReadAll(MboxBinaryParser parser)
        {
            var messages = new List<(string, string)>();
            while (true)
            {
                using var output = new MemoryStream();
                parser.GetNextEmail(output, out var id);
                if (output.Length == 0)
                {
                    return messages;
                }

                messages.Add((Encoding.ASCII.GetString(output.ToArray()), id));
            }
        }

        [Fact]
        public void Mboxrd_splits_at_each_separator_keeps_the_sender_id_and_unquotes_from_lines()
        {
            // In mboxrd the separator lines are left out of the texts, one '>' is taken off the
            // quoted line, and each id is the sender's part before '@' ("alice" from "alice@xxx").
            using var parser = new MboxoBinaryParser(new MemoryStream(Encoding.ASCII.GetBytes(Mbox)), FileSystemArchiveFormatType.MboxRd, "us-ascii");

            var messages = ReadAll(parser);

            Assert.Equal(2, messages.Count);
            Assert.Equal("Subject: one\n\nbody one\nFrom the archive\n", messages[0].Text);
            Assert.Equal("alice", messages[0].Id);
            Assert.Equal("Subject: two\n\nbody two\n", messages[1].Text);
            Assert.Equal("bob", messages[1].Id);
        }

        [Fact]
        public void Mboxo_leaves_quoted_from_lines_as_they_are()
        {
            using var parser = new MboxoBinaryParser(new MemoryStream(Encoding.ASCII.GetBytes(Mbox)), FileSystemArchiveFormatType.Mboxo, "us-ascii");

            var messages = ReadAll(parser);

            Assert.Contains(">From the archive\n", messages[0].Text);
        }

        [Fact]
        public void Eml_file_is_one_message_and_other_extensions_give_none()
        {
            // A fresh temporary directory for both files, deleted in the finally block.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var eml = Path.Combine(dir, "a.eml");
            var txt = Path.Combine(dir, "a.txt");
            File.WriteAllText(eml, "Subject: only\n\nbody\n");
            File.WriteAllText(txt, "Subject: only\n\nbody\n");
            try
            {
                Assert.Single(ReadAll(new EmlBinaryParser(eml)));
                // The same content under a .txt name gives no message at all.
                Assert.Empty(ReadAll(new EmlBinaryParser(txt)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
