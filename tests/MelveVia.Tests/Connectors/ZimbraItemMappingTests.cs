/*
 * Tests hand hand-written server answers to the folder, folder-loader, sharing-rights and
 * SOAP-fault code, and check the items, folders, rights and messages those produce. Types and
 * methods that the test project cannot call directly (the loader, the resource-string lookup, the
 * REST client and FetchItems) are found by name and invoked through reflection. The later tests
 * start a loopback HTTP server through Serve. It answers admin and delegate logins itself and
 * passes every other request to the test's own function, so the service, token and client classes
 * send real requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // What the Zimbra export reads from the server's answers (written here as text): the folder
    // tree, a search page's items, sharing rights and SOAP faults. (The item exporters build their
    // records through the data stores, which need Windows; see README.)
    public class ZimbraItemMappingTests
    {
        /// <summary>
        /// The namespace the search and tag answers are written in.
        /// </summary>
        private const string Mail = "urn:zimbraMail";
        /// <summary>
        /// Throws at type initialization if the type cannot be found, which fails every test in the
        /// class.
        /// </summary>
        private static readonly Type Loader = typeof(ZimbraFolder).Assembly.GetType("ZimbraFolderLoader", true);
        /// <summary>
        /// Invokes the static non-public method aqt on ResourceStrings with the given id and casts
        /// the result. The XML below is built from these results, so it uses the same names the
        /// loader reads.
        /// </summary>
        private static string S(int id) => (string)typeof(ZimbraFolder).Assembly.GetType("ResourceStrings", true)
            .GetMethod("aqt", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { id });

        [Fact]
        public void A_search_page_maps_flags_dates_and_sizes_and_says_whether_more_follow()
        {
            // The item element name passed to ParseFolderInfo comes from this folder type.
            var folder = new ZimbraFolder(new Configuration(false)) { FolderType = BasicFolderType.Inbox };
            // The first item has flags, a timestamp, a size and tag 5. The second has empty flags,
            // d="0" and no s attribute.
            string page = $@"<soap:Envelope xmlns:soap=""http://www.w3.org/2003/05/soap-envelope""><soap:Body>
                <SearchResponse xmlns=""{Mail}"" more=""1"">
                  <m id=""257"" f=""uf!"" d=""1583712000000"" s=""2048"" l=""2"" t=""5""><su>Budget</su></m>
                  <m id=""258"" f="""" d=""0"" l=""2""><su>Re: Budget</su></m>
                </SearchResponse></soap:Body></soap:Envelope>";
            bool more = false;

            // With no service passed, Tags stays null even though the first item carries t="5".
            var items = folder.ParseFolderInfo(null, page, ZimbraFolder.GetFolderItemName(folder.FolderType), ref more);

            Assert.True(more);
            Assert.Equal(new[] { "257", "258" }, items.Select(i => i.Id));
            var first = items[0];
            // The flag letters "uf!" make the item unread, flagged and high priority; empty flags
            // make the second item read.
            Assert.Equal((false, true, true), (first.IsRead, first.IsFlagged, first.IsHighPriority));
            // d is milliseconds since the Unix epoch: 1583712000000 ms is 1583712000 s, which is
            // 1577836800 (2020-01-01) plus 68 days of 86400 s, giving 9 March 2020 at midnight.
            Assert.Equal(new DateTime(2020, 3, 9, 0, 0, 0), first.Date);
            Assert.Equal((2048L, "Budget", "2", MessageType.Mail), (first.Size, first.Subject, first.ParentId, first.MessageType));
            Assert.Null(first.Tags);
            // Without the server's size, the item's own XML is counted.
            Assert.True(items[1].IsRead);
            Assert.Equal(Encoding.UTF8.GetByteCount(items[1].Content), items[1].Size);

            // more="0" clears the flag passed by ref; the element name "m" is passed here
            // literally.
            folder.ParseFolderInfo(null, page.Replace(@"more=""1""", @"more=""0"""), "m", ref more);
            Assert.False(more);
        }

        [Fact]
        public void Item_kinds_follow_the_element_and_its_attributes_and_each_folder_kind_searches_its_own()
        {
            var folder = new ZimbraFolder(new Configuration(false));
            // Each snippet is parsed, and its element's local name is passed with it.
            MessageType Kind(string xml) { var e = XElement.Parse(xml); return folder.GetMessageType(e, e.Name.LocalName); }

            // A cn element with a type attribute of "group" is a Group; without one it is a
            // Contact. A task with an allowance attribute is a TaskRequest, and a bare task is a
            // Task.
            Assert.Equal(MessageType.Group, Kind(@"<cn><a n=""type"">group</a><a n=""nickname"">Team</a></cn>"));
            Assert.Equal(MessageType.Contact, Kind(@"<cn><a n=""firstName"">Ann</a></cn>"));
            Assert.Equal(MessageType.TaskRequest, Kind(@"<task><a n=""allowance"">REPLY</a></task>"));
            Assert.Equal(MessageType.Task, Kind(@"<task/>"));
            Assert.Equal(MessageType.Appointment, Kind(@"<appt/>"));

            // Shared calendar items, trash and tasks each get their own search type and element
            // name.
            Assert.Equal(("appointment", "appt"), (ZimbraFolder.GetFolderItemType(BasicFolderType.VirtualSharedCalendarItems), ZimbraFolder.GetFolderItemName(BasicFolderType.VirtualSharedCalendarItems)));
            Assert.Equal(("message", "m"), (ZimbraFolder.GetFolderItemType(BasicFolderType.VirtualTrash), ZimbraFolder.GetFolderItemName(BasicFolderType.VirtualTrash)));
            Assert.Equal(("task", "task"), (ZimbraFolder.GetFolderItemType(BasicFolderType.Tasks), ZimbraFolder.GetFolderItemName(BasicFolderType.Tasks)));
        }

        // Folder, attribute and path names are hidden strings; the tree below uses their stand-ins.
        [Fact]
        public void The_folder_tree_classifies_folders_by_path_parent_and_view_and_drops_unknown_views()
        {
            // The defaults give a nested folder id "1" and no children when none are passed.
            string Folder(string name, string view, string inner = "", string id = "1") =>
                $@"<{S(844188966)} {S(844187600)}=""{name}"" {S(844189022)}=""{view}"" {S(844187463)}=""{id}"">{inner}</{S(844188966)}>";
            // The tree nests an outer folder around folder 2, which holds Projects (300), a shared
            // calendar (301) with a read-write grant, Chats (302) with the view "chat" and the
            // child Old, and Archive (303).
            string tree = $@"<GetFolderResponse xmlns=""{S(844185836)}""><{S(844188942)}>"
                + Folder(S(844189413), "", Folder(S(844189332), "", Folder("Projects", "", id: "300"), id: "2")
                    + Folder("Team calendar", S(844186345), $@"<{S(844189024)} {S(844191769)}=""bob@example.com"" {S(844189152)}=""rw""/>", id: "301")
                    + Folder("Chats", "chat", Folder("Old", ""), id: "302")
                    + Folder("Archive", "", id: "303"))
                + $"</{S(844188942)}></GetFolderResponse>";
            var configuration = new Configuration(false);
            // The base URL given here is prefixed to each folder's path to form its Url.
            object loader = Activator.CreateInstance(Loader, configuration, "https://mail.example.com/home/ann/");

            // The three getters read what LoadFolders stored, so it must run first.
            Loader.GetMethod("LoadFolders").Invoke(loader, new object[] { tree });
            var folders = (List<ZimbraFolder>)Loader.GetMethod("GetFolders").Invoke(loader, null);
            var mail = (List<ZimbraFolder>)Loader.GetMethod("GetMailFolders").Invoke(loader, null);
            var calendars = (List<ZimbraFolder>)Loader.GetMethod("GetCalendarFolders").Invoke(loader, null);

            // The unknown root is walked, not added; its children start their own paths.
            Assert.Equal(new[] { "2", "300", "301", "303" }, folders.Select(f => f.FolderId));
            // Chats and its child Old (id 1) are both missing above, so an unknown view drops the
            // whole branch. Three of the kept folders are mail folders; the shared calendar is not
            // among them.
            Assert.Equal(new[] { BasicFolderType.Inbox, BasicFolderType.VirtualSpamItems, BasicFolderType.UserFolder }, mail.Select(f => f.FolderType));
            var inboxChild = folders.Single(f => f.FolderId == "300");
            // The child's path joins its parent's name, a separator string and its own name, and
            // its Url is the base URL followed by that path.
            Assert.Equal((S(844189332) + S(844188995) + "Projects", "https://mail.example.com/home/ann/" + S(844189332) + S(844188995) + "Projects"), (inboxChild.Path, inboxChild.Url));
            Assert.Equal(string.Empty, folders.Single(f => f.FolderId == "2").Name);
            var shared = Assert.Single(calendars);
            // EncodedPath escapes the space in the name as %20.
            Assert.Equal((BasicFolderType.VirtualSharedCalendarItems, "Team%20calendar"), (shared.FolderType, shared.EncodedPath));
            var acl = Assert.Single(shared.Acls);
            // The grant letters "rw" become read and edit.
            Assert.Equal(("bob@example.com", InternalCalendar.RIGHTS_READ | InternalCalendar.RIGHTS_EDIT), (acl.UserId, acl.Permission));
        }

        [Fact]
        public void A_subfolder_escapes_its_whole_path_and_only_a_folders_own_grants_are_its_rights()
        {
            // Every grant is read-only; the parent and the child each carry one, for different
            // users.
            string Grant(string user) => $@"<{S(844189024)} {S(844191769)}=""{user}"" {S(844189152)}=""r""/>";
            string Folder(string name, string inner, string id) =>
                $@"<{S(844188966)} {S(844187600)}=""{name}"" {S(844189022)}=""{S(844186345)}"" {S(844187463)}=""{id}"">{inner}</{S(844188966)}>";
            string tree = $@"<GetFolderResponse xmlns=""{S(844185836)}""><{S(844188942)}>"
                + Folder("Team calendar", Grant("bob@example.com") + Folder("Week plan", Grant("carl@example.com"), "302"), "301")
                + $"</{S(844188942)}></GetFolderResponse>";
            object loader = Activator.CreateInstance(Loader, new Configuration(false), "https://mail.example.com/home/ann/");

            Loader.GetMethod("LoadFolders").Invoke(loader, new object[] { tree });
            var folders = (List<ZimbraFolder>)Loader.GetMethod("GetFolders").Invoke(loader, null);

            // The parent keeps only its own grant, not the child's.
            Assert.Equal("bob@example.com", Assert.Single(folders.Single(f => f.FolderId == "301").Acls).UserId);
            var child = folders.Single(f => f.FolderId == "302");
            // The child does not inherit the parent's grant either.
            Assert.Equal("carl@example.com", Assert.Single(child.Acls).UserId);
            // Both segments are escaped, joined by the same separator as the unescaped path.
            Assert.Equal("Team%20calendar" + S(844188995) + "Week%20plan", child.EncodedPath);
        }

        [Fact]
        public void Sharing_rights_letters_combine_into_calendar_rights_whatever_their_order()
        {
            // An empty string gives no rights. Order and repetition do not matter, so "rw" and
            // "wrr" are equal. "d" alone gives both delete and add-folder.
            Assert.Equal(0, ZimbraAcl.GetPermissions(string.Empty));
            Assert.Equal(ZimbraAcl.GetPermissions("rw"), ZimbraAcl.GetPermissions("wrr"));
            Assert.Equal(InternalCalendar.RIGHTS_DELETE | InternalCalendar.RIGHTS_ADD_FOLDER, ZimbraAcl.GetPermissions("d"));
            Assert.Equal(InternalCalendar.RIGHTS_READ | InternalCalendar.RIGHTS_EDIT | InternalCalendar.RIGHTS_ADD | InternalCalendar.RIGHTS_FREE_BUSY,
                ZimbraAcl.GetPermissions("rwif"));
        }

        // A loopback Zimbra server: answer gets each request and its body and gives the response
        // body, or null for a refusal. Logins are answered with a token named after the account.
        private static System.Net.HttpListener Serve(Func<System.Net.HttpListenerRequest, string, string> answer, out Configuration configuration)
        {
            // Takes a free port the same way as in the request-helper tests.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new System.Net.HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // Runs until the listener stops; GetContext throws once the server is disposed, which
            // ends the loop.
            System.Threading.Tasks.Task.Run(() =>
            {
                while (server.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try { context = server.GetContext(); } catch { return; }
                    var request = context.Request;
                    string body = new System.IO.StreamReader(request.InputStream).ReadToEnd();
                    var account = System.Text.RegularExpressions.Regex.Match(body, @"<account by=""name"">([^@<]*)").Groups[1].Value;
                    // Admin and delegate logins are answered here, so each test's function only
                    // sees the requests under test.
                    string response = body.Contains("<AuthRequest")
                        ? Envelope(@"<AuthResponse xmlns=""urn:zimbraAdmin""><authToken>admin-token</authToken></AuthResponse>")
                        : body.Contains("<DelegateAuthRequest")
                            ? Envelope($@"<DelegateAuthResponse xmlns=""urn:zimbraAdmin""><authToken>{account}-token</authToken></DelegateAuthResponse>")
                            : answer(request, body);
                    // A null answer becomes a 401 with an empty body; any other answer, even plain
                    // text, is sent with 200.
                    context.Response.StatusCode = response == null ? 401 : 200;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(response ?? string.Empty));
                    context.Response.Close();
                }
            });
            // Points the service and token classes at this server over plain HTTP.
            configuration = new Configuration(false)
            {
                ZimbraServerAddress = "127.0.0.1", ZimbraSOAPPort = port, ZimbraSoapConnectionProtocol = ConnectionProtocol.HTTP,
                ZimbraAdminName = "admin@example.com", ZimbraAdminPassword = "secret", GMailTimeout = 30000,
            };
            return server;
        }

        /// <summary>
        /// A SOAP 1.2 envelope around the given body.
        /// </summary>
        private static string Envelope(string body) =>
            $@"<soap:Envelope xmlns:soap=""http://www.w3.org/2003/05/soap-envelope""><soap:Body>{body}</soap:Body></soap:Envelope>";

        // A REST download carries the delegate's token as Zimbra's token parameter; the server
        // refuses any other request.
        [Fact]
        public void A_rest_download_names_the_delegates_token_for_the_server()
        {
            // Only a request carrying auth=qp and the delegate token of the account before the @
            // gets the calendar; any other request gets a 401.
            using var server = Serve((request, body) =>
                request.QueryString["auth"] == "qp" && request.QueryString["zauthtoken"] == "ann-token" ? "BEGIN:VCALENDAR" : null, out var configuration);
            var port = configuration.ZimbraSOAPPort;
            var token = new ZimbraToken(configuration, "ann@example.com");
            // The REST client is built by name, from the token and the configuration.
            object client = Activator.CreateInstance(typeof(ZimbraFolder).Assembly.GetType("ZimbraRestClient", true), token, configuration);

            var text = client.GetType().GetMethod("GetText").Invoke(client, new object[] { $"http://127.0.0.1:{port}/home/ann@example.com/Calendar?fmt=ics" });

            Assert.Equal("BEGIN:VCALENDAR", text);
        }

        // The server's search knows the item types "message", "appointment", "task" and "contact";
        // it leaves "f" out of an item without flags.
        [Fact]
        public void A_contacts_folder_searches_for_contacts_and_reads_them()
        {
            // The contact is returned only if the search asks for types="contact", so a single
            // result shows which type this folder searched for.
            using var server = Serve((request, body) => Envelope($@"<SearchResponse xmlns=""{Mail}"" more=""0"">"
                + (body.Contains(@"types=""contact""") ? @"<cn id=""301"" d=""1583712000000"" l=""7""><a n=""firstName"">Ann</a></cn>" : "")
                + "</SearchResponse>"), out var configuration);
            var service = new ZimbraService(new ZimbraToken(configuration, "ann@example.com"), configuration);
            var folder = new ZimbraFolder(configuration) { FolderType = BasicFolderType.Contacts, FolderId = "7" };
            // Reflection writes by-ref results back into this array, so args[5] holds the value
            // FetchItems left in that parameter.
            var args = new object[] { service, 0, 0L, 0L, @"inid:""7""", true };

            var items = (IEnumerable<ZimbraItem>)typeof(ZimbraFolder).GetMethod("FetchItems", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(folder, args);

            var contact = Assert.Single(items);
            Assert.Equal(("301", MessageType.Contact), (contact.Id, contact.MessageType));
            // The answer says more="0", so the by-ref flag comes back false.
            Assert.False((bool)args[5]);
        }

        // Tag ids belong to one mailbox: the same id names another tag in another account's mailbox.
        [Fact]
        public void Each_account_reads_its_own_tag_names_and_a_failed_tag_request_is_made_again()
        {
            // Counts requests made with the first account's token. The first is answered with
            // plain text under status 200, which cannot be parsed as XML.
            int annTagRequests = 0;
            using var server = Serve((request, body) =>
            {
                if (body.Contains("<authToken>ann-token</authToken>") && ++annTagRequests == 1) return "Service Unavailable";
                return Envelope($@"<GetTagResponse xmlns=""{Mail}""><tag id=""5"" name=""{(body.Contains("ann-token") ? "Red" : "Blue")}""/></GetTagResponse>");
            }, out var configuration);
            // With this set, the search page's tag ids are resolved to names through a tag
            // request.
            configuration.ZimbraCategories = true;
            string page = Envelope($@"<SearchResponse xmlns=""{Mail}"" more=""0""><m id=""257"" f="""" d=""0"" l=""2"" t=""5""><su>Budget</su></m></SearchResponse>");
            // Each call builds its own service and folder, and the returned function reuses them,
            // so both calls for the first account share one service.
            Func<List<string>> Reader(string account)
            {
                var service = new ZimbraService(new ZimbraToken(configuration, account + "@example.com"), configuration);
                var folder = new ZimbraFolder(configuration) { FolderType = BasicFolderType.Inbox };
                bool more = false;
                return () => folder.ParseFolderInfo(service, page, "m", ref more).Single().Tags;
            }
            var ann = Reader("ann");

            // The plain-text answer makes the first read throw XmlException.
            Assert.Throws<System.Xml.XmlException>(() => ann());
            // The second read sends the tag request again and gets the name, so the failure is not
            // kept.
            Assert.Equal(new[] { "Red" }, ann());
            // The same tag id 5, asked for with the other account's token, gives a different name.
            Assert.Equal(new[] { "Blue" }, Reader("bob")());
        }

        // The sender renews its tokens when the fault's code says the token expired or is missing.
        [Fact]
        public void A_soap_fault_gives_its_reason_and_its_code_and_other_bodies_are_kept_whole()
        {
            // The fault carries a reason text and, in its detail, an error code.
            const string fault = @"<soap:Envelope xmlns:soap=""http://www.w3.org/2003/05/soap-envelope""><soap:Body><soap:Fault>
                <soap:Code><soap:Value>soap:Sender</soap:Value></soap:Code>
                <soap:Reason><soap:Text>auth credentials have expired</soap:Text></soap:Reason>
                <soap:Detail><Error xmlns=""urn:zimbra""><Code>service.AUTH_EXPIRED</Code><Trace>qtp-1</Trace></Error></soap:Detail>
                </soap:Fault></soap:Body></soap:Envelope>";

            var exception = new SoapException("The remote server returned an error: (500).", fault);

            // ErrorCode is read from the Code element inside the detail's Error.
            Assert.Equal("service.AUTH_EXPIRED", exception.ErrorCode);
            // Message is the given message, then the reason text, then "Error code: " and the
            // code, joined with \n.
            Assert.Equal("The remote server returned an error: (500).\nauth credentials have expired\nError code: service.AUTH_EXPIRED", exception.Message);
            // A body that is not a fault becomes the ErrorCode whole.
            Assert.Equal("Service Unavailable", new SoapException("failed", "Service Unavailable").ErrorCode);
        }
    }
}
