/*
 * Pins the common parsing and conversion helpers with small inline inputs: connection-string
 * editing, Base64 decoding and streaming, RTF-to-HTML and MIME text extraction, XML element
 * lookup, recurrence-rule splitting, time-zone mapping, alarm durations, HTML stripping and
 * SHA-512. Each test compares the helper's result either with a literal or with the framework's
 * own result for the same bytes.
 */
using System.IO;
using System.Text;
using MelveVia.Migrate.Common;
using Xunit;

namespace MelveVia.Tests.Common
{
    // The text formats the jobs read: connection strings (every database), Base64 (cloud storage
    // hashes, attachments), iCalendar recurrence rules and alarm times (Exchange calendar import,
    // Zimbra and Scalix calendars), the Windows/IANA time-zone table (calendar migration), HTML
    // bodies stripped to text (tasks, contacts, appointments) and the hashes of StringUtil.
    public class ParserTests
    {
        [Fact]
        public void Connection_string_keeps_quoted_semicolons_and_edits_keys_in_place()
        {
            // The quoted password holds a semicolon, which must not end the pair.
            var helper = ConnectionStringHelper.Get("Host=db;Password=\"a;b\";Database=main");

            // The lookup ignores case, since "password" finds the Password key.
            Assert.True(helper.TryGetValue("password", out var password));
            // The value comes back with its quotes still around it.
            Assert.Equal("\"a;b\"", password);

            helper.AddOrUpdate("DATABASE", "other");
            helper.Remove("Host");
            helper.AddOrUpdate("Port", "5433");
            // Edits keep the key order. The updated Database stays in its slot with its original
            // casing rather than the DATABASE used to update it. The removed Host leaves no empty
            // pair, and the new Port is appended at the end.
            Assert.Equal("Password=\"a;b\";Database=other;Port=5433", helper.GetConnectionString());
            Assert.False(helper.TryGetValue("host", out _));
        }

        [Fact]
        public void Connection_string_with_spaces_and_an_apostrophe_in_a_value_keeps_every_key()
        {
            // Spaces follow each semicolon, and the apostrophe inside the password does not open a
            // quoted value.
            var helper = ConnectionStringHelper.Get("Host=db; Password=it's; Database=main");

            Assert.True(helper.TryGetValue("password", out var password));
            Assert.Equal("it's", password);
            helper.AddOrUpdate("database", "other");
            // The spaces after the semicolons are dropped on output. Database is still found after
            // the apostrophe and rewritten.
            Assert.Equal("Host=db;Password=it's;Database=other", helper.GetConnectionString());
        }

        [Fact]
        public void Base64_decodes_padding_and_rejects_bad_length_or_characters()
        {
            // TWE= is two bytes of data with one pad sign. TWFu is three bytes with no padding.
            Assert.Equal("Ma", Encoding.ASCII.GetString(Base64.Decode("TWE=")));
            Assert.Equal("Man", Encoding.ASCII.GetString(Base64.Decode("TWFu")));
            // Three characters is not a multiple of four, so this throws the length error. An
            // asterisk, or a pad sign before the end, throws the character error instead.
            Assert.Throws<BadLengthException>(() => Base64.Decode("TWE"));
            Assert.Throws<BadCharacterException>(() => Base64.Decode("TW*="));
            Assert.Throws<BadCharacterException>(() => Base64.Decode("T=Fu"));
        }

        [Fact]
        public void Streamed_base64_matches_the_framework_encoding_across_chunks()
        {
            // 7000 = 3 × 2333 + 1, so the encoding ends with a partial group and padding. The
            // fixed seed makes any failure repeatable.
            var data = new byte[7000];
            new System.Random(7).NextBytes(data);
            using var output = new MemoryStream();

            output.WriteAsAsciiBase64(new MemoryStream(data));

            Assert.Equal(System.Convert.ToBase64String(data), Encoding.ASCII.GetString(output.ToArray()));
        }

        [Fact]
        public void Rtf_mail_body_becomes_html_and_an_empty_body_gives_null()
        {
            // A minimal RTF document with a font table, a bold group and the escaped byte \'e9.
            // The test expects that byte to come out as é.
            byte[] rtf = Encoding.UTF8.GetBytes(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 Arial;}}\f0 Hello {\b bold} caf\'e9\par}");

            string html = StringUtil.GetHtmlBodyFromRtf(rtf);

            Assert.Contains("Hello", html);
            // Either b or strong is accepted, with or without attributes.
            Assert.Matches("<(b|strong)[^>]*>bold</(b|strong)>", html);
            Assert.Contains("caf\u00e9", html);
            // An empty input yields null rather than an empty string.
            Assert.Null(StringUtil.GetHtmlBodyFromRtf(new byte[0]));
        }

        [Fact]
        public void A_quoted_printable_text_part_decodes_its_utf8_encoded_words()
        {
            // Wraps the body in a single-part MIME header that declares UTF-8 and quoted-printable
            // transfer encoding.
            static string PlainText(string body) => MelveVia.Migrate.Migration.Core.MimeUtils.GetMimePlainText(Encoding.UTF8.GetBytes(
                "Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\n" + body), null);

            Assert.Equal("Organizer: J\u00f6rg", PlainText("Organizer: =?utf-8?B?SsO2cmc=?="));
            // Encoded words in the body text are decoded. The charset name matches whatever its
            // case, and plain text between two encoded words is kept.
            Assert.Equal("J\u00f6rg and Anna", PlainText("=?utf-8?B?SsO2cmc=?= and =?UTF-8?B?QW5uYQ==?="));
        }

        [Fact]
        public void An_element_is_found_by_name_also_when_it_is_the_root()
        {
            // As the Scalix exporter reads a member's display name out of a member's XML.
            string xml = "<?xml version=\"1.0\"?><DisplayName> Sales </DisplayName>";

            // The value is trimmed of surrounding spaces. The element XML keeps those spaces and
            // leaves out the XML declaration.
            Assert.Equal("Sales", StringUtil.GetElementValue(xml, "DisplayName"));
            Assert.Equal("<DisplayName> Sales </DisplayName>", StringUtil.GetElementXml(xml, "DisplayName"));
        }

        [Fact]
        public void Recurrence_parts_give_null_for_missing_keys_and_drop_malformed_parts()
        {
            // The separator is passed in. BROKEN has no equals sign and so yields no entry.
            var parts = ICalHelper.GetRecurrenceParts("FREQ=WEEKLY;BYDAY=MO,WE;COUNT=3;BROKEN", ';');

            Assert.Equal("WEEKLY", parts["FREQ"]);
            Assert.Equal("MO,WE", parts["BYDAY"]);
            // Reading a key that was never set gives null rather than throwing.
            Assert.Null(parts["INTERVAL"]);
            Assert.False(parts.ContainsKey("BROKEN"));
        }

        [Fact]
        public void Time_zone_table_maps_iana_ids_to_windows_ids_both_ways()
        {
            Assert.Equal("Eastern Standard Time", TimeZoneUtil.OlsonMap["America/New_York"].WindowsName);
            Assert.Equal("America/New_York", TimeZoneUtil.WindowsMap["Eastern Standard Time"]);
            // Europe/Berlin resolves directly, so the UTC argument is not needed.
            Assert.Equal("W. Europe Standard Time", TimeZoneUtil.ResolveSeriesTimeZoneId(null, "Europe/Berlin", null, "UTC"));
            // An unknown IANA id in the second argument does not end resolution; Asia/Tokyo from
            // the third argument then gives Tokyo Standard Time.
            Assert.Equal("Tokyo Standard Time", TimeZoneUtil.ResolveSeriesTimeZoneId(null, "Nowhere/Else", "Asia/Tokyo", "UTC"));
        }

        [Fact]
        public void A_calendar_zone_with_a_half_hour_offset_maps_to_that_zone()
        {
            // The VTIMEZONE has only a STANDARD part with a fixed +05:30 offset, and its TZID is a
            // custom name. The expected zone has to come from that offset.
            string ics = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//t//t//EN\r\nBEGIN:VTIMEZONE\r\nTZID:Office Time\r\n" +
                         "BEGIN:STANDARD\r\nDTSTART:19700101T000000\r\nTZOFFSETFROM:+0530\r\nTZOFFSETTO:+0530\r\nEND:STANDARD\r\n" +
                         "END:VTIMEZONE\r\nEND:VCALENDAR\r\n";
            // detail starts as null and is filled in through the ref argument.
            TimeZoneDetail detail = null;

            TimeZoneUtil.GetDateFromTzid(ics, new System.DateTime(2024, 3, 4, 9, 0, 0), "Office Time", ref detail);

            // The expected id is Asia/Calcutta, the name the table gives for this offset.
            Assert.Equal("Asia/Calcutta", detail?.OlsonId);
        }

        [Fact]
        public void A_time_string_with_a_lowercase_unit_gives_its_minutes()
        {
            // An alarm trigger as the iCalendar parser hands it over.
            Assert.Equal(15, StringUtil.ExtractTimeMins("-pt15m"));
            // Each hour counts as 60 minutes, so 2h gives 120. The leading minus of a trigger
            // before the event does not make the result negative.
            Assert.Equal(120, StringUtil.ExtractTimeMins("-PT2h"));
        }

        [Fact]
        public void Stripping_html_keeps_the_tags_asked_for_with_their_closing_tags()
        {
            // Only b is kept. The div and i tags go but their text stays, and the space between
            // </b> and <i> survives.
            Assert.Equal("Hi <b>there</b> you", StringUtil.StripHtml("<div>Hi <b>there</b> <i>you</i></div>", new System.Collections.Generic.List<string> { "b" }));
        }

        [Fact]
        public void Stripping_html_with_two_style_blocks_keeps_the_text_between_them()
        {
            // A reply above a forwarded mail that brought its own style block.
            string html = "<html><head><style>p{margin:0}</style></head><body><p>See below</p><div><style>td{color:red}</style><p>Original</p></div></body></html>";

            // The rules inside both style blocks are dropped. The two paragraphs come out joined
            // by a single space.
            Assert.Equal("See below Original", StringUtil.StripHtmlAgility(html));
        }

        [Fact]
        public void A_sha512_hash_is_the_64_byte_sha512_digest()
        {
            // The digest is taken over the UTF-8 bytes, so é counts as two bytes.
            Assert.Equal(System.Security.Cryptography.SHA512.HashData(Encoding.UTF8.GetBytes("caf\u00e9")), StringUtil.SHA512("caf\u00e9"));
        }
    }
}
