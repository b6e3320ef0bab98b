/*
 * Checks how ProcessedExportInfo combines a Vault export's parts: Drive error rows read through
 * DriveErrorMap, error totals from errors.xml, and per-account message counts beside Drive counts.
 * ErrorCount, SuccessCount and HasContent derive the per-user answers from these.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CsvHelper;
using MelveVia.Migrate.Migration.Google.Vault;
using Xunit;

namespace MelveVia.Tests.Google
{
    // A Vault export comes with count and error CSV files for Drive, an errors.xml for mail and
    // chat, and per-account message totals; together they decide whether a user had content and
    // how many items succeeded or failed.
    public class VaultFileTests
    {
        /// <summary>
        /// The header row varies between exports; each spelling must fill the same two fields.
        /// </summary>
        [Theory]
        [InlineData("DocumentId,ErrorDescription")]
        [InlineData("Document ID,Error Description")]
        [InlineData("Doc ID,Error")]
        public void Drive_error_rows_are_read_under_any_of_their_header_spellings(string header)
        {
            var csv = header + "\n1AbCdEfGhIjKlMnOp,File too large\n";
            using var reader = new CsvReader(new StringReader(csv), CultureInfo.InvariantCulture);
            // Registering DriveErrorMap lets the reader accept each header spelling in the theory.
            reader.Context.RegisterClassMap<DriveErrorMap>();

            var rows = reader.GetRecords<DriveCSVError>().ToList();

            var row = Assert.Single(rows);
            Assert.Equal("1AbCdEfGhIjKlMnOp", row.DocumentId);
            Assert.Equal("File too large", row.ErrorDescription);
        }

        [Fact]
        public void The_errors_file_gives_the_message_and_chat_error_counts()
        {
            const string xml = @"<Errors>
  <Summary>
    <AccountErrorsCount>1</AccountErrorsCount>
    <PartialAccountErrorsCount>0</PartialAccountErrorsCount>
    <MessageErrorsSummary><MessageErrorsCount>2</MessageErrorsCount></MessageErrorsSummary>
    <ChatErrorsSummary><ChatErrorsCount>1</ChatErrorsCount></ChatErrorsSummary>
  </Summary>
</Errors>";
            var errors = (Errors)new XmlSerializer(typeof(Errors)).Deserialize(new StringReader(xml))!;

            var info = new ProcessedExportInfo
            {
                MessageErrors = errors,
                DriveErrors = new List<DriveCSVError> { new(), new(), new() }
            };

            Assert.Equal(1, errors.Summary.AccountErrorsCount);
            // Two message errors, one chat error and three Drive rows make 6; the account error
            // count is left out of the sum.
            Assert.Equal(2 + 1 + 3, info.ErrorCount());
        }

        [Fact]
        public void Missing_error_parts_count_as_none()
        {
            // With neither part set the count is 0.
            Assert.Equal(0, new ProcessedExportInfo().ErrorCount());
        }

        [Fact]
        public void Success_adds_the_account_messages_to_the_first_Drive_count()
        {
            var info = new ProcessedExportInfo
            {
                MessageCSVResults = new List<MessageCSVResult>
                {
                    new() { Email = "someone@example.com", SuccessCount = 5 },
                    new() { Email = "Ann@Example.com", SuccessCount = 7 },
                },
                DriveCSVResults = new List<DriveCSVResult> { new() { Count = 4 }, new() { Count = 100 } }
            };

            // The mixed-case address matches ignoring case, so its 7 messages join 4, the first
            // Drive count; the second count, 100, is not used.
            Assert.Equal(7 + 4, info.SuccessCount("ann@example.com"));
            // An address without a message row gets the Drive count alone.
            Assert.Equal(4, info.SuccessCount("nobody@example.com"));
        }

        [Fact]
        public void Content_needs_item_metadata_besides_exported_items()
        {
            var info = new ProcessedExportInfo
            {
                MessageCSVResults = new List<MessageCSVResult> { new() { Email = "ann@example.com", SuccessCount = 3 } }
            };

            // Exported messages alone do not count as content without item metadata.
            Assert.False(info.HasContent("ann@example.com"));
            info.HasItemMetaData = true;
            Assert.True(info.HasContent("ann@example.com"));
            // With metadata set, an address without message rows still has none.
            Assert.False(info.HasContent("bob@example.com"));

            info.DriveCSVResults = new List<DriveCSVResult> { new() { Count = 1 } };
            // A Drive count gives content to that address as well.
            Assert.True(info.HasContent("bob@example.com"));
        }
    }
}
