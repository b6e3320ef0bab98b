/*
 * Tests drive the address-book and calendar exporters against a scripted request helper and a
 * recorder, then run the real request helper against a loopback HTTP server. The scripted helper
 * logs every call in order and answers with text chosen from the action name, URL and query. The
 * recorder keeps the cards, books, calendars, appointments and error messages the exporters hand
 * back. Each address-book scenario builds a fresh exporter, helper and recorder, so no scenario
 * sees another's calls. The last two tests check the request's headers, query encoding and body,
 * and that a 500 is sent again while a 404 is not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Oracle.Communications;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // The Oracle Communications export (009): address books paged from the contacts REST interface
    // and handed on as vCard lines, calendars listed over CalDAV, and the requests themselves. The
    // server's answers are text written here. The items the exporters make open a store once a
    // user is given; the exporters run here without a user, as the connection test runs them; the
    // vCard processor, which always makes contacts, is not run.
    public class OracleCommunicationsExportTests
    {
        /// <summary>
        /// Put in front of the JSON answers that the list and page scenarios expect to be read.
        /// </summary>
        private const string Prefix = ")]}'";

        /// <summary>
        /// Each call is appended to Calls, then answered by Answer. Answer must be set before the
        /// exporter sends anything, or invoking the null delegate throws NullReferenceException;
        /// the calendar test sets it after wiring.
        /// </summary>
        private sealed class Server : IOracleCommunicationsWebRequestHelper
        {
            public readonly List<(string Action, string Url, Dictionary<string, string> Query, string Method, string Payload)> Calls = new();
            public Func<string, string, Dictionary<string, string>, string> Answer;

            /// <summary>
            /// Forwards with a null query so both overloads feed one Calls list; reading Query on
            /// such a call would fail, so the tests only read it for page and card calls.
            /// </summary>
            public string Execute(string actionInfo, string url, string method, string contentType = null, string payLoad = null) =>
                Execute(actionInfo, url, null, method, contentType, payLoad);

            public string Execute(string actionInfo, string url, Dictionary<string, string> queryStringParams, string method, string contentType = null, string payLoad = null)
            {
                // The call is logged before Answer runs, so a request whose answer throws still
                // shows up in Calls.
                Calls.Add((actionInfo, url, queryStringParams, method, payLoad));
                return Answer(actionInfo, url, queryStringParams);
            }
        }

        /// <summary>
        /// One object serves as both exporters' processor so a test can read everything from one
        /// place. Errors become "book: " or "calendar: " plus the exception's message, which is the
        /// text the failure scenario matches; a null exception leaves just the prefix.
        /// </summary>
        private sealed class Records : IVCardProcessor, IOracleCommunicationsAddressBookProcessor, IOracleCommunicationsAppointmentProcessor
        {
            public readonly List<(string Book, List<string> Lines)> Cards = new();
            public readonly List<string> Problems = new();
            public readonly List<InternalAddressBook> Books = new();
            public readonly List<InternalCalendar> Calendars = new();
            public readonly List<(string Url, string Calendar, string Ics)> Appointments = new();

            /// <summary>
            /// Throws so that any attempt to hand cards over as a file, rather than as lines, fails
            /// the test.
            /// </summary>
            public void ProcessVCF(string addressbook, string filePath) => throw new InvalidOperationException("the exporter hands lines");
            public void ProcessVCF(string addressbook, List<string> lines) => Cards.Add((addressbook, lines));
            public void SaveAddressBookResult(InternalAddressBook addressBook) => Books.Add(addressBook);
            public void SaveAddressBookError(InternalAddressBook addressBook, Exception ex = null) => Problems.Add("book: " + ex?.Message);
            public void ProcessAppointment(string downloadUrl, string calendarName, string icsText) => Appointments.Add((downloadUrl, calendarName, icsText));
            public void SaveCalendarResult(InternalCalendar calendar, bool recordSuccessCount = true) => Calendars.Add(calendar);
            public void SaveCalendarError(InternalCalendar calendar, Exception ex = null) => Problems.Add("calendar: " + ex?.Message);
        }

        /// <summary>
        /// A batch size of 2 makes five contacts take three pages. The exclusion list is what keeps
        /// the listing's TASKS/ collection out of the calendar results.
        /// </summary>
        private static Configuration Config() => new Configuration(false)
        {
            OracleCommunicationsContactsRestEndpoint = "https://occ.test/rest/",
            OracleCommunicationsCalendarEndpoint = "https://occ.test/",
            OracleCommunicationsContactsBatchSize = 2,
            OracleCommunicationsCalendarExclusions = new List<string> { "/tasks/" },
        };

        /// <summary>
        /// The two nulls are the constructor's other parameters; the helper and both processors are
        /// set before any export call. The tuple lets a test replace all four at once.
        /// </summary>
        private static (OracleCommunicationsAddressBookExporter Exporter, Server Server, Records Records, UserStatistics Statistics) AddressBookExporter(
            Func<string, string, Dictionary<string, string>, string> answer)
        {
            var configuration = Config();
            var statistics = new UserStatistics();
            var exporter = new OracleCommunicationsAddressBookExporter(configuration, null, statistics, null);
            var server = new Server { Answer = answer };
            var records = new Records();
            exporter.InitWebRequestHelper(server);
            exporter.InitVCardProcessor(records);
            exporter.InitAddressBookProcessor(records);
            return (exporter, server, records, statistics);
        }

        /// <summary>
        /// One address book whose uri ends in the name and whose display name is the name, so the
        /// saved book's Id and Name both come out as that name.
        /// </summary>
        private static string Book(string name) => Prefix + "{\"addressbook\":[{\"uri\":\"https://occ.test/home/jdoe/" + name + "\",\"displayname\":\"" + name + "\"}]}";

        [Fact]
        public void An_address_book_is_paged_by_the_batch_size_and_each_page_of_vcards_is_handed_on_line_by_line()
        {
            // Page entries are named c and d plus the page's offset, so each card request's
            // payload shows which page it served. Every other action gets one card with mixed line
            // endings.
            var (exporter, server, records, statistics) = AddressBookExporter((action, url, query) => action switch
            {
                "get contact groups" => Book("Friends"),
                "Get AddressBook" => Prefix + "{\"entry\":[{\"uri\":\"c" + query["offset"] + "\"},{\"uri\":\"d" + query["offset"] + "\"}],\"totalResults\":\"5\"}",
                _ => "BEGIN:VCARD\r\nUID:1\n\nEND:VCARD\r",
            });

            exporter.ProcessAddressBooks();

            // The first request is the book list, sent under the configured REST endpoint.
            Assert.StartsWith("https://occ.test/rest/addressbook/?addressBookOwner=", server.Calls[0].Url);
            // 5 contacts in pages of 2: offsets 0, 2 and 4, each page's cards asked for by their uris.
            var pages = server.Calls.Where(c => c.Action == "Get AddressBook").ToList();
            Assert.Equal(new[] { "0", "2", "4" }, pages.Select(c => c.Query["offset"]));
            // Every page asks for exactly the batch size, including the last one, which holds a
            // single contact.
            Assert.All(pages, c => Assert.Equal(("2", "vCard1"), (c.Query["limit"], c.Query["output"])));
            var cards = server.Calls.Where(c => c.Action == "Get VCards").ToList();
            // One card request per page, so three for offsets 0, 2 and 4.
            Assert.Equal(3, cards.Count);
            // The second page (offset 2) is fetched by PUT, its JSON body listing the uris of that
            // page's entries, c2 and d2.
            Assert.Equal(("PUT", "vCardBulk"), (cards[1].Method, cards[1].Query["output"]));
            Assert.Equal("{\"addressbook\":[{\"uri\":\"c2\"},{\"uri\":\"d2\"}]}", cards[1].Payload);

            Assert.Equal(3, records.Cards.Count);
            Assert.All(records.Cards, card => Assert.Equal("Friends", card.Book));
            // "BEGIN:VCARD\r\nUID:1\n\nEND:VCARD\r" splits on both \r\n and \n, and the empty line
            // between them is dropped, leaving three lines.
            Assert.All(records.Cards, card => Assert.Equal(new[] { "BEGIN:VCARD", "UID:1", "END:VCARD" }, card.Lines));
            // The book is saved once, after all its pages, not once per page.
            var book = Assert.Single(records.Books);
            Assert.Equal(("Friends", "Friends"), (book.Id, book.Name));
            Assert.Equal(0, statistics.ContactExportFailure);
            Assert.Empty(records.Problems);
        }

        [Fact]
        public void An_unreadable_list_is_a_failure_an_empty_book_is_saved_and_a_failed_page_of_cards_is_recorded_against_its_book()
        {
            // A list answer without the prefix and with no books is counted as one contact export
            // failure.
            var (exporter, server, records, statistics) = AddressBookExporter((action, url, query) => "{\"addressbook\":[]}");
            exporter.ProcessAddressBooks();
            Assert.Equal(1, statistics.ContactExportFailure);

            (exporter, server, records, statistics) = AddressBookExporter((action, url, query) =>
                action == "get contact groups" ? Book("Work") : Prefix + "{\"entry\":[],\"totalResults\":\"0\"}");
            // With totalResults 0 the book is still saved, but no card request is ever made.
            exporter.ProcessAddressBooks();
            Assert.Equal(0, statistics.ContactExportFailure);
            Assert.Equal("Work", Assert.Single(records.Books).Name);
            Assert.DoesNotContain(server.Calls, c => c.Action == "Get VCards");

            (exporter, server, records, statistics) = AddressBookExporter((action, url, query) => action switch
            {
                "get contact groups" => Book("Work"),
                "Get AddressBook" => Prefix + "{\"entry\":[{\"uri\":\"c\"}],\"totalResults\":\"1\"}",
                _ => throw new IOException("reset"),
            });
            // A card request that throws is recorded as a book error carrying the exception's
            // message. The book is still saved, and the failure counter is not raised.
            exporter.ProcessAddressBooks();
            Assert.Equal("book: reset", Assert.Single(records.Problems));
            Assert.Single(records.Books);
            Assert.Equal(0, statistics.ContactExportFailure);
        }

        [Fact]
        public void Calendars_are_listed_without_the_excluded_collections_and_each_ics_item_is_downloaded()
        {
            var configuration = Config();
            var exporter = new OracleCommunicationsCalendarExporter(configuration, null, new UserStatistics(), null);
            var server = new Server();
            var records = new Records();
            exporter.InitWebRequestHelper(server);
            exporter.InitAppointmentProcessor(records);
            const string home = "https://occ.test/dav/jdoe@source.test/";
            server.Answer = (action, url, query) =>
            {
                // The listing holds two calendars, a TASKS/ collection and an .ics item under
                // Work.
                if (action == "Get Calendar User Calendar List")
                {
                    return "<multistatus xmlns=\"DAV:\">" + string.Concat(new[] { home + "Work/", home + "TASKS/", home + "Work/a.ics", home + "Travel/" }
                        .Select(href => "<response><href>" + href + "</href></response>")) + "</multistatus>";
                }

                // Action names are matched exactly, trailing space included.
                if (action == "Get calendar ")
                {
                    // Requests go to the caldav form of the URL; removing "caldav/occ.test" gives
                    // back the href the server would report. The answer lists the collection
                    // itself and one item, 1.ics.
                    var collection = url.Replace("https://occ.test/caldav/occ.test", "https://occ.test");
                    return "<d:multistatus xmlns:d=\"DAV:\"><d:response><d:href>" + collection + "</d:href></d:response>"
                        + "<d:response><d:href>" + collection + "1.ics</d:href></d:response></d:multistatus>";
                }

                // Every other request, which here is an item download, gets the same calendar
                // text.
                return "BEGIN:VCALENDAR";
            };

            // Only Work/ and Travel/ remain: the excluded collection and the .ics entry are both
            // dropped.
            Assert.Equal(new[] { home + "Work/", home + "Travel/" }, exporter.GetCalendars("jdoe@source.test"));
            // The user's calendar home is listed by PROPFIND at the endpoint plus "caldav/" plus
            // the user.
            Assert.Equal("https://occ.test/caldav/jdoe@source.test/", server.Calls[0].Url);
            Assert.Equal("PROPFIND", server.Calls[0].Method);

            exporter.ProcessCalendars();

            Assert.Equal(new[] { "Work", "Travel" }, records.Calendars.Select(c => c.Name));
            // The collection's own href is not downloaded, only 1.ics. Each appointment carries
            // the href form of its URL and the calendar's last path segment as its name.
            Assert.Equal(new[] { (home + "Work/1.ics", "Work", "BEGIN:VCALENDAR"), (home + "Travel/1.ics", "Travel", "BEGIN:VCALENDAR") }, records.Appointments);
            // Items are fetched by GET and collections by REPORT, both at endpoint + "caldav/" +
            // host + href path.
            Assert.Contains(server.Calls, c => c.Url == "https://occ.test/caldav/occ.test/dav/jdoe@source.test/Work/1.ics" && c.Method == "GET");
            Assert.Contains(server.Calls, c => c.Url == "https://occ.test/caldav/occ.test/dav/jdoe@source.test/Travel/" && c.Method == "REPORT");
            Assert.Empty(records.Problems);
        }

        [Fact]
        public void Requests_carry_the_basic_log_in_and_the_encoded_query_and_a_refused_request_is_not_retried()
        {
            using var http = LocalServer(out var port);
            var seen = new List<(string Url, string Method, string Authorization, string Body)>();
            // Serves exactly three requests, keeping each one's raw URL, method, Authorization
            // header and body. A URL containing "missing" gets 404 and the rest 200, with body
            // "answer " plus the request's index.
            var serving = Task.Run(() =>
            {
                for (var i = 0; i < 3; i++)
                {
                    var context = http.GetContext();
                    using var reader = new StreamReader(context.Request.InputStream);
                    seen.Add((context.Request.RawUrl, context.Request.HttpMethod, context.Request.Headers["Authorization"], reader.ReadToEnd()));
                    context.Response.StatusCode = context.Request.RawUrl.Contains("missing") ? 404 : 200;
                    var answer = Encoding.UTF8.GetBytes("answer " + i);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
            // The helper is given a user name and password, which it sends as the basic log-in
            // seen below.
            var helper = new OracleCommunicationsWebRequestHelper(new Configuration(false), "admin", "s3cret");
            var root = $"http://127.0.0.1:{port}/rest/";

            Assert.Equal("answer 0", helper.Execute("list", root + "addressbook", new Dictionary<string, string> { ["addressBookOwner"] = "j doe@x.test", ["output"] = "vCard1" }, "GET"));
            Assert.Equal("answer 1", helper.Execute("cards", root + "addressbook", "PUT", "application/json", "{\"a\":1}"));
            // A 404 surfaces as this exception with the status name NotFound in its message.
            var refused = Assert.Throws<OracleCommunicationExporterException>(() => helper.Execute("missing", root + "missing", "GET"));
            Assert.Contains("NotFound", refused.Message);
            // Bounds the wait, so a helper that sent too few requests fails here instead of
            // hanging.
            Assert.True(serving.Wait(TimeSpan.FromSeconds(10)));

            Assert.Equal("/rest/addressbook?addressBookOwner=j+doe%40x.test&output=vCard1", seen[0].Url);
            // Basic scheme: base64 of "admin:s3cret" in ASCII.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:s3cret")), seen[0].Authorization);
            Assert.Equal(("PUT", "{\"a\":1}"), (seen[1].Method, seen[1].Body));
            // Exactly three requests reached the server, so the 404 was sent once and not
            // repeated.
            Assert.Equal(3, seen.Count);
        }

        [Fact]
        public void A_request_that_fails_with_a_server_error_is_sent_again_and_its_second_answer_returned()
        {
            // The first answer is a 500, the second a 200.
            using var http = LocalServer(out var port);
            var bodies = new List<string>();
            var serving = Task.Run(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = http.GetContext();
                    using var reader = new StreamReader(context.Request.InputStream);
                    bodies.Add(reader.ReadToEnd());
                    context.Response.StatusCode = i == 0 ? 500 : 200;
                    var answer = Encoding.UTF8.GetBytes("answer " + i);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
            var helper = new OracleCommunicationsWebRequestHelper(new Configuration(false), "admin", "s3cret");

            // The helper returns the body of the retry ("answer 1"), not that of the failed first
            // try.
            Assert.Equal("answer 1", helper.Execute("cards", $"http://127.0.0.1:{port}/rest/addressbook", "PUT", "application/json", "{\"a\":1}"));
            Assert.True(serving.Wait(TimeSpan.FromSeconds(10)));
            // The retry sends the same payload again.
            Assert.Equal(new[] { "{\"a\":1}", "{\"a\":1}" }, bodies);
        }

        // An HTTP server on a free loopback port, for the request helper to call.
        private static HttpListener LocalServer(out int port)
        {
            // Port 0 lets the operating system pick a free loopback port. It is read, then
            // released so the HttpListener can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            // HttpListener prefixes must end in "/".
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            return http;
        }
    }
}
