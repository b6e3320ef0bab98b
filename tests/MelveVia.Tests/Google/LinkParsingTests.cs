using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.LinkParser;
using MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;
using Xunit;

namespace MelveVia.Tests.Google
{
    // The link parser finds Drive links in documents, looks their file ids up in the mapping of
    // migrated files and writes the destination ids back in place.
    public class LinkParsingTests
    {
        private const string SourceId = "1AbCdEfGhIjKlMnOpQrStUvWxYz";
        private const string DestinationId = "9ZyXwVuTsRqPoNmLkJiHgFeDcBa";

        private sealed class MappingProvider : ILinkMappingProvider
        {
            private readonly Dictionary<string, DocumentMappingEntry> _mappings = new()
            {
                [SourceId] = new DocumentMappingEntry { SourceId = SourceId, DestinationId = DestinationId }
            };

            public int Count => _mappings.Count;

            public bool TryGetMapping(string sourceFileId, out DocumentMappingEntry? mapping) =>
                _mappings.TryGetValue(sourceFileId, out mapping);

            public bool IsDestinationId(string fileId) => fileId == DestinationId;
        }

        [Theory]
        [InlineData("https://docs.google.com/document/d/" + SourceId + "/edit")]
        [InlineData("https://docs.google.com/a/example.com/spreadsheets/u/0/d/" + SourceId + "/edit#gid=0")]
        [InlineData("https://drive.google.com/drive/u/1/folders/" + SourceId)]
        [InlineData("https://drive.google.com/open?id=" + SourceId)]
        [InlineData("https://drive.google.com/uc?export=download&amp;id=" + SourceId)]
        [InlineData("https://script.google.com/d/" + SourceId + "/edit")]
        public void File_ids_are_read_from_every_Drive_link_form(string url)
        {
            Assert.True(GoogleLinkPatterns.TryExtractFileId(url, out var fileId));
            Assert.Equal(SourceId, fileId);
        }

        [Theory]
        [InlineData("https://docs.google.com/document/d/e/2PACX-1vQabcdefghijklmnop/pub")]
        [InlineData("https://docs.google.com/document/d/short/edit")]
        [InlineData("https://example.com/document/d/" + SourceId)]
        [InlineData("")]
        public void Published_previews_short_ids_and_other_hosts_give_no_id(string url)
        {
            Assert.False(GoogleLinkPatterns.TryExtractFileId(url, out _));
        }

        [Fact]
        public void Only_the_Workspace_content_hosts_count_as_Drive_links()
        {
            Assert.True(GoogleLinkPatterns.IsGoogleDriveUrl("https://docs.google.com/anything"));
            Assert.True(GoogleLinkPatterns.IsGoogleDriveUrl("http://script.google.com/x"));
            Assert.False(GoogleLinkPatterns.IsGoogleDriveUrl("https://mail.google.com/mail"));
            Assert.False(GoogleLinkPatterns.IsGoogleDriveUrl(null));
        }

        [Fact]
        public void The_id_is_replaced_only_at_segment_or_query_boundaries()
        {
            Assert.Equal("https://drive.google.com/open?id=" + DestinationId + "&usp=sharing",
                GoogleLinkPatterns.ReplaceFileIdInUrl("https://drive.google.com/open?id=" + SourceId + "&usp=sharing", SourceId, DestinationId));
            // The same text inside a longer id is left alone.
            var longer = "https://docs.google.com/document/d/" + SourceId + "X/edit";
            Assert.Equal(longer, GoogleLinkPatterns.ReplaceFileIdInUrl(longer, SourceId, DestinationId));
        }

        [Fact]
        public void Mapped_links_in_text_are_rewritten_and_trailing_punctuation_is_kept()
        {
            var text = "See https://docs.google.com/document/d/" + SourceId + "/edit. And https://docs.google.com/document/d/UnmappedIdUnmappedId/edit";

            var result = GoogleLinkPatterns.ReplaceGoogleUrlsInText(text, new MappingProvider(), out var count);

            Assert.Equal(1, count);
            Assert.Equal("See https://docs.google.com/document/d/" + DestinationId + "/edit. And https://docs.google.com/document/d/UnmappedIdUnmappedId/edit", result);
        }

        [Fact]
        public void Text_without_mapped_links_gives_null_so_nothing_is_written()
        {
            Assert.Null(GoogleLinkPatterns.ReplaceGoogleUrlsInText("no links here", new MappingProvider(), out var count));
            Assert.Equal(0, count);
            Assert.Null(GoogleLinkPatterns.ReplaceGoogleUrlsInText(null, new MappingProvider(), out _));
        }

        [Fact]
        public void Cell_spans_are_replaced_left_to_right_and_indexes_are_reanchored()
        {
            // "ab[LINK]cd[X]" : replace "LINK" (2..6) with "L" and "X" (8..9) with "YYY".
            var rewrite = SheetsCellTextRewriter.Apply("abLINKcdX", new List<CellTextSpanReplacement>
            {
                new(8, 1, "YYY"),
                new(2, 4, "L"),
            });

            Assert.Equal("abLcdYYY", rewrite.NewValue);
            Assert.Equal(1, rewrite.Reanchor(1));   // before the first span: unchanged
            Assert.Equal(4, rewrite.Reanchor(7));   // after the first span: shifted by -3
            Assert.Equal(3, rewrite.Reanchor(4));   // inside the first span: clamped to its end
            Assert.Equal(8, rewrite.Reanchor(9));   // after both spans: -3 + 2
        }

        [Fact]
        public void Overlapping_or_out_of_range_spans_are_rejected()
        {
            Assert.Throws<System.ArgumentException>(() => SheetsCellTextRewriter.Apply("abcdef",
                new List<CellTextSpanReplacement> { new(0, 3, "x"), new(2, 2, "y") }));
            Assert.Throws<System.ArgumentException>(() => SheetsCellTextRewriter.Apply("abc",
                new List<CellTextSpanReplacement> { new(2, 5, "x") }));
        }

        [Theory]
        [InlineData("aXa", "aYa", 1, 1, 1)]
        [InlineData("aa", "aaa", 2, 0, 1)]
        [InlineData("same", "same", 4, 0, 0)]
        public void The_changed_span_lies_between_the_common_prefix_and_suffix(string oldText, string newText, int start, int oldLength, int newLength)
        {
            Assert.Equal((start, oldLength, newLength), SheetsCellTextRewriter.FindChangedSpan(oldText, newText));
        }

        [Fact]
        public void Only_the_three_Office_formats_are_rewritten_as_binaries()
        {
            Assert.Equal(OoxmlDocumentType.Word, OoxmlBinaryMimeTypes.TypeOf(OoxmlBinaryMimeTypes.Word));
            Assert.Equal(OoxmlDocumentType.Excel, OoxmlBinaryMimeTypes.TypeOf(OoxmlBinaryMimeTypes.Excel));
            Assert.Equal(OoxmlDocumentType.PowerPoint, OoxmlBinaryMimeTypes.TypeOf(OoxmlBinaryMimeTypes.PowerPoint));
            Assert.Null(OoxmlBinaryMimeTypes.TypeOf("application/pdf"));
            Assert.False(OoxmlBinaryMimeTypes.IsSupported("application/vnd.google-apps.document"));
        }
    }
}
