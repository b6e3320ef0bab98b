/*
 * Covers the link rewriter from URL parsing up to API requests. GoogleLinkPatterns reads and swaps
 * Drive file ids in URLs and in free text. The Docs, Slides and Sheets processors walk fetched
 * content and, through a GoogleLinkUrlScanner, turn each link whose id the mapping provider knows
 * into update requests while tallying a LinkUpdateResult. Office365LinkUrlScanner keys SharePoint
 * files by GUID or address, and SqliteBackedLinkMappingProvider loads mappings from a repository
 * into a cache that providers of one domain share.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Google.LinkParser;
using MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;
using Xunit;
using static MelveVia.Tests.Storage.BackupRestoreTests;
using Docs = Google.Apis.Docs.v1.Data;
using Sheets = Google.Apis.Sheets.v4.Data;
using Slides = Google.Apis.Slides.v1.Data;

namespace MelveVia.Tests.Google
{
    // The link parser finds Drive links in documents, looks their file ids up in the mapping of
    // migrated files and writes the destination ids back in place: in text, in Docs and Slides
    // text runs, in Sheets cells, and for Office 365 sources by item GUID or address.
    public class LinkParsingTests
    {
        /// <summary>
        /// The one id pair the stub maps; expected outputs are written by swapping one constant for
        /// the other.
        /// </summary>
        private const string SourceId = "1AbCdEfGhIjKlMnOpQrStUvWxYz";
        private const string DestinationId = "9ZyXwVuTsRqPoNmLkJiHgFeDcBa";

        /// <summary>
        /// Stub that maps only SourceId, so any other id, such as UnmappedIdUnmappedId, reports no
        /// mapping; IsDestinationId is true only for DestinationId.
        /// </summary>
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

        /// <summary>
        /// The id sits after /d/, after an /a/ domain and /u/0 prefix, after /folders/, in an id=
        /// parameter even when the &amp; before it is HTML-escaped as &amp;amp;, and in an Apps
        /// Script URL.
        /// </summary>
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

        /// <summary>
        /// Each is expected to fail: an id after /d/e/ (a published copy), an id too short to be a
        /// file id, a non-Google host, and empty input.
        /// </summary>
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
            // The docs host with any path and the script host over http qualify; another
            // google.com host does not, and null gives false instead of throwing.
            Assert.True(GoogleLinkPatterns.IsGoogleDriveUrl("https://docs.google.com/anything"));
            Assert.True(GoogleLinkPatterns.IsGoogleDriveUrl("http://script.google.com/x"));
            Assert.False(GoogleLinkPatterns.IsGoogleDriveUrl("https://mail.google.com/mail"));
            Assert.False(GoogleLinkPatterns.IsGoogleDriveUrl(null));
        }

        [Fact]
        public void The_id_is_replaced_only_at_segment_or_query_boundaries()
        {
            // An id followed by & in the query is swapped, and the rest of the query stays as it
            // was.
            Assert.Equal("https://drive.google.com/open?id=" + DestinationId + "&usp=sharing",
                GoogleLinkPatterns.ReplaceFileIdInUrl("https://drive.google.com/open?id=" + SourceId + "&usp=sharing", SourceId, DestinationId));
            // The same text inside a longer id is left alone.
            var longer = "https://docs.google.com/document/d/" + SourceId + "X/edit";
            Assert.Equal(longer, GoogleLinkPatterns.ReplaceFileIdInUrl(longer, SourceId, DestinationId));
        }

        [Fact]
        public void Mapped_links_in_text_are_rewritten_and_trailing_punctuation_is_kept()
        {
            // The full stop after the first link belongs to the sentence; the second link's id is
            // unknown to the stub.
            var text = "See https://docs.google.com/document/d/" + SourceId + "/edit. And https://docs.google.com/document/d/UnmappedIdUnmappedId/edit";

            var result = GoogleLinkPatterns.ReplaceGoogleUrlsInText(text, new MappingProvider(), out var count);

            // Only replaced links are counted; the unmapped one adds nothing and is kept word for
            // word.
            Assert.Equal(1, count);
            Assert.Equal("See https://docs.google.com/document/d/" + DestinationId + "/edit. And https://docs.google.com/document/d/UnmappedIdUnmappedId/edit", result);
        }

        [Fact]
        public void Text_without_mapped_links_gives_null_so_nothing_is_written()
        {
            // Null, also for null input, tells the caller there is nothing to write back; count is
            // still set to zero.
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

            // "ab" stays, "LINK" becomes "L" (length -3), "cd" stays, and "X" becomes "YYY"
            // (length +2).
            Assert.Equal("abLcdYYY", rewrite.NewValue);
            Assert.Equal(1, rewrite.Reanchor(1));   // before the first span: unchanged
            Assert.Equal(4, rewrite.Reanchor(7));   // after the first span: shifted by -3
            // Old index 4 lies in 2..6, whose replacement "L" fills 2..3 of the new text.
            Assert.Equal(3, rewrite.Reanchor(4));   // inside the first span: clamped to its end
            Assert.Equal(8, rewrite.Reanchor(9));   // after both spans: -3 + 2
        }

        [Fact]
        public void Overlapping_or_out_of_range_spans_are_rejected()
        {
            // Spans 0..3 and 2..4 share index 2; the second call asks for 2..7 in a
            // three-character text.
            Assert.Throws<System.ArgumentException>(() => SheetsCellTextRewriter.Apply("abcdef",
                new List<CellTextSpanReplacement> { new(0, 3, "x"), new(2, 2, "y") }));
            Assert.Throws<System.ArgumentException>(() => SheetsCellTextRewriter.Apply("abc",
                new List<CellTextSpanReplacement> { new(2, 5, "x") }));
        }

        /// <summary>
        /// In the second case "aa" is a prefix of "aaa", so the change is an empty old span and one
        /// new character at index 2; equal texts give an empty span at their end.
        /// </summary>
        [Theory]
        [InlineData("aXa", "aYa", 1, 1, 1)]
        [InlineData("aa", "aaa", 2, 0, 1)]
        [InlineData("same", "same", 4, 0, 0)]
        public void The_changed_span_lies_between_the_common_prefix_and_suffix(string oldText, string newText, int start, int oldLength, int newLength)
        {
            Assert.Equal((start, oldLength, newLength), SheetsCellTextRewriter.FindChangedSpan(oldText, newText));
        }

        private const string SourceUrl = "https://docs.google.com/document/d/" + SourceId + "/edit";
        private const string DestinationUrl = "https://docs.google.com/document/d/" + DestinationId + "/edit";

        [Fact]
        public void A_Docs_run_showing_its_address_gets_the_new_text_and_link_edited_last_first()
        {
            // Three linked runs: "Minutes ", whose text is no URL; SourceUrl plus the paragraph's
            // newline, spanning 9 to 10 + SourceUrl.Length; and a run linked to an id the stub
            // cannot map.
            var doc = new Docs.Document
            {
                Body = new Docs.Body
                {
                    Content = new List<Docs.StructuralElement>
                    {
                        new() { Paragraph = new Docs.Paragraph { Elements = new List<Docs.ParagraphElement>
                        {
                            new() { StartIndex = 1, EndIndex = 9, TextRun = new Docs.TextRun { Content = "Minutes ", TextStyle = new Docs.TextStyle { Link = new Docs.Link { Url = SourceUrl } } } },
                            new() { StartIndex = 9, EndIndex = 10 + SourceUrl.Length, TextRun = new Docs.TextRun { Content = SourceUrl + "\n", TextStyle = new Docs.TextStyle { Link = new Docs.Link { Url = SourceUrl } } } },
                            new() { StartIndex = 80, EndIndex = 85, TextRun = new Docs.TextRun { Content = "other", TextStyle = new Docs.TextStyle { Link = new Docs.Link { Url = "https://docs.google.com/document/d/UnmappedIdUnmappedId/edit" } } } },
                        } } },
                    },
                },
            };
            var result = new LinkUpdateResult();

            var requests = GoogleDocsLinkProcessor.BuildHyperlinkRequests(doc, new MappingProvider(), result, new GoogleLinkUrlScanner(new MappingProvider()));

            // The first run keeps its text and only its link changes.
            Assert.Equal("link", requests[0].UpdateTextStyle.Fields);
            Assert.Equal(DestinationUrl, requests[0].UpdateTextStyle.TextStyle.Link.Url);
            // The second run's address is replaced (listed style, insert, delete; sent reversed),
            // without its paragraph's newline.
            Assert.Equal(DestinationUrl, requests[1].UpdateTextStyle.TextStyle.Link.Url);
            // The new text starts at 9, so the restyled range ends at 9 plus the new URL's length.
            Assert.Equal(9 + DestinationUrl.Length, requests[1].UpdateTextStyle.Range.EndIndex);
            Assert.Equal(DestinationUrl, requests[2].InsertText.Text);
            // The delete ends one short of the run's end index, so the newline stays.
            Assert.Equal(9 + SourceUrl.Length, requests[3].DeleteContentRange.Range.EndIndex);
            Assert.Equal(4, requests.Count);
            // All three runs link into Drive, two resolve through the stub, and the third's id is
            // recorded as unmapped.
            Assert.Equal(3, result.GoogleDriveLinksFound);
            Assert.Equal(2, result.MappingsMatched);
            Assert.Contains("UnmappedIdUnmappedId", result.UnmappedKeys);
            // The delete and the insert stay in the chunk of the request that follows them.
            requests.Reverse();
            // Reversed, the order is delete, insert, run two's style, run one's style; at a size
            // of 2 the first three stay together, giving chunks of 3 and 1.
            Assert.Equal(new[] { 3, 1 }, GoogleDocsLinkProcessor.ChunkRequests(requests, 2).ConvertAll(c => c.Count));
        }

        [Fact]
        public void A_Slides_text_run_in_a_table_cell_is_repointed_within_that_cell()
        {
            // One table row of two cells; only the second cell's text holds a linked run, at
            // indexes 4 to 9 within that cell.
            var page = new List<Slides.PageElement>
            {
                new()
                {
                    ObjectId = "table1",
                    Table = new Slides.Table { TableRows = new List<Slides.TableRow>
                    {
                        new() { TableCells = new List<Slides.TableCell> { new(), new() { Text = new Slides.TextContent { TextElements = new List<Slides.TextElement>
                        {
                            new() { StartIndex = 4, EndIndex = 9, TextRun = new Slides.TextRun { Content = "notes", Style = new Slides.TextStyle { Link = new Slides.Link { Url = SourceUrl } } } },
                        } } } } },
                    } },
                },
            };
            var result = new LinkUpdateResult();

            var request = Assert.Single(GoogleSlidesLinkProcessor.BuildUpdateRequestsForPage(page, new MappingProvider(), result, new GoogleLinkUrlScanner(new MappingProvider())));

            Assert.Equal("table1", request.UpdateTextStyle.ObjectId);
            // The request targets the table object and column 1, the second cell, and keeps the
            // run's cell-relative indexes; the text "notes" is no address, so only the link style
            // changes.
            Assert.Equal(1, request.UpdateTextStyle.CellLocation.ColumnIndex);
            Assert.Equal((4, 9), (request.UpdateTextStyle.TextRange.StartIndex, request.UpdateTextStyle.TextRange.EndIndex));
            Assert.Equal(DestinationUrl, request.UpdateTextStyle.Style.Link.Url);
            Assert.Equal(1, result.LinksReplaced);
        }

        [Fact]
        public void Sheet_cells_get_a_new_formula_or_a_rewritten_value_and_are_counted_by_kind()
        {
            // Rows start at grid row 2; the one row holds a HYPERLINK formula, a string with a URL
            // inside it, and a string without a link.
            var sheet = new Sheets.Sheet
            {
                Data = new List<Sheets.GridData>
                {
                    new()
                    {
                        StartRow = 2,
                        RowData = new List<Sheets.RowData>
                        {
                            new() { Values = new List<Sheets.CellData>
                            {
                                new() { UserEnteredValue = new Sheets.ExtendedValue { FormulaValue = "=HYPERLINK(\"" + SourceUrl + "\",\"Minutes\")" } },
                                new() { UserEnteredValue = new Sheets.ExtendedValue { StringValue = "see " + SourceUrl + " today" } },
                                new() { UserEnteredValue = new Sheets.ExtendedValue { StringValue = "no link" } },
                            } },
                        },
                    },
                },
            };
            var processor = new GoogleSheetsLinkProcessor(null, new MappingProvider(), null, new GoogleLinkUrlScanner(new MappingProvider()));
            var result = new LinkUpdateResult();

            // "Plan" is the sheet's title and 7 its sheet id, which each request's start
            // coordinate carries.
            var requests = processor.BuildRequestsForSheet(sheet, "Plan", 7, result, out var categories);

            // The cell without a link yields no request.
            Assert.Equal(2, requests.Count);
            Assert.Equal("=HYPERLINK(\"" + DestinationUrl + "\",\"Minutes\")", requests[0].UpdateCells.Rows[0].Values[0].UserEnteredValue.FormulaValue);
            // Row 2 is StartRow plus the row's offset 0; column 0 is the formula cell.
            Assert.Equal((7, 2, 0), (requests[0].UpdateCells.Start.SheetId, requests[0].UpdateCells.Start.RowIndex, requests[0].UpdateCells.Start.ColumnIndex));
            Assert.Equal("see " + DestinationUrl + " today", requests[1].UpdateCells.Rows[0].Values[0].UserEnteredValue.StringValue);
            Assert.Equal(1, requests[1].UpdateCells.Start.ColumnIndex);
            // Three cells have content, one holding a hyperlink formula and one a plain URL, and
            // both of those URLs were mapped.
            Assert.Equal((3, 1, 1, 2), (categories.TotalCellsWithContent, categories.HyperlinkFormulas, categories.PlainUrls, categories.MappedUrls));
            Assert.Equal(2, result.LinksReplaced);
        }

        /// <summary>
        /// The first form carries the item GUID in sourcedoc with percent-encoded braces and upper
        /// case, and is keyed by the bare GUID in lower case; the second is a direct path, keyed by
        /// the address without its query and with %20 decoded.
        /// </summary>
        [Theory]
        [InlineData("https://contoso.sharepoint.com/:w:/r/sites/team/_layouts/15/Doc.aspx?sourcedoc=%7B0A1B2C3D-0000-4000-8000-00000000ABCD%7D&file=a.docx", "0a1b2c3d-0000-4000-8000-00000000abcd")]
        [InlineData("https://contoso.sharepoint.com/sites/team/Shared%20Documents/Plan.docx?web=1", "https://contoso.sharepoint.com/sites/team/Shared Documents/Plan.docx")]
        public void Office_365_files_are_known_by_their_item_guid_or_their_address(string url, string key)
        {
            var scanner = new Office365LinkUrlScanner(new MappingProvider(), null);

            Assert.True(scanner.TryExtractSourceKey(url, out var sourceKey));
            Assert.Equal(key, sourceKey);
            // The destination is an open?id= Drive URL built from the new id alone, whichever
            // source form was given.
            Assert.Equal("https://drive.google.com/open?id=" + DestinationId, scanner.BuildDestinationUrl(url, sourceKey, DestinationId));
        }

        [Fact]
        public void A_sharing_link_without_a_resolver_and_other_hosts_give_no_Office_365_key()
        {
            var scanner = new Office365LinkUrlScanner(new MappingProvider(), null);

            // With no resolver passed, a /:x:/g/ sharing link yields no key, a non-SharePoint host
            // yields none, and an address followed by a full stop is still found in text.
            Assert.False(scanner.TryExtractSourceKey("https://contoso.sharepoint.com/:x:/g/personal/ann/EabcDEF", out _));
            Assert.False(scanner.TryExtractSourceKey("https://example.com/sites/team/a.docx", out _));
            Assert.True(scanner.ContainsSourceUrl("read https://contoso.sharepoint.com/sites/a/b.docx."));
        }

        [Fact]
        public void Only_the_three_Office_formats_are_rewritten_as_binaries()
        {
            // The Word, Excel and PowerPoint MIME types map to their document type; PDF maps to
            // null and a native Google document type is not supported.
            Assert.Equal(OoxmlDocumentType.Word, OoxmlBinaryMimeTypes.TypeOf(OoxmlBinaryMimeTypes.Word));
            Assert.Equal(OoxmlDocumentType.Excel, OoxmlBinaryMimeTypes.TypeOf(OoxmlBinaryMimeTypes.Excel));
            Assert.Equal(OoxmlDocumentType.PowerPoint, OoxmlBinaryMimeTypes.TypeOf(OoxmlBinaryMimeTypes.PowerPoint));
            Assert.Null(OoxmlBinaryMimeTypes.TypeOf("application/pdf"));
            Assert.False(OoxmlBinaryMimeTypes.IsSupported("application/vnd.google-apps.document"));
        }

        [Fact]
        public void The_domains_mappings_fill_the_mapping_cache_once_and_the_next_worker_reuses_it()
        {
            // A temporary root and a random application name keep this test's storage apart from
            // other runs.
            var root = Directory.CreateTempSubdirectory("linkmap").FullName;
            var configuration = new Configuration(false) { ApplicationName = Guid.NewGuid().ToString(), StorageLocation = StorageLocation.OtherFolder, StorageLocationFolder = root };
            configuration.InitStorageContext();
            Directory.CreateDirectory(configuration.StorageContext.GetApplicationFolder(configuration.ApplicationName) + FolderContext.DataFolderPart);
            var reads = 0;
            // Proxy, from BackupRestoreTests through the static using, fakes the repository: each
            // call bumps reads and returns the one mapping.
            IInternalDocumentMappingRepository Repository() => Proxy<IInternalDocumentMappingRepository>.Create((_, _) =>
            {
                reads++;
                return new[] { new DocumentMappingEntry { SourceId = SourceId, DestinationId = DestinationId } };
            });

            // The first provider for the domain fills the cache; the second, with the same
            // configuration and domain, reads it, so one repository read in all is expected.
            new SqliteBackedLinkMappingProvider(configuration, "contoso.test", Repository);
            var provider = new SqliteBackedLinkMappingProvider(configuration, "contoso.test", Repository);

            Assert.True(provider.TryGetMapping(SourceId, out var mapping));
            Assert.Equal(DestinationId, mapping!.DestinationId);
            Assert.True(provider.IsDestinationId(DestinationId));
            Assert.Equal(1, reads);
            Directory.Delete(root, true);
        }
    }
}
