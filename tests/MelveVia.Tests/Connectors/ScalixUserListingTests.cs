/*
 * Starts a local HTTP listener whose replies depend on the request path and the XML body, runs
 * ScalixDomainItemsCollector against it, and checks the users it returns and the requests it sent.
 * The other tests call private parsing methods of ScalixService through reflection to check how
 * status replies and user details are read. Listen records each request body in a shared queue,
 * and the collector test counts and inspects those bodies after GetDomainItems returns.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Scalix;
using MelveVia.Migrate.Migration.Scalix.DomainItems;
using System.Linq;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // 031's Scalix source: the domain-items collector lists the users through ScalixService's admin API
    // (one call-users query per surname letter, then user-details per returned id), answered here by a
    // local listener with XML written below. The rest of 031 reads its names through StringTable, whose
    // resource the repository does not hold, so only this plain-string path can run.
    public class ScalixUserListingTests
    {
        /// <summary>
        /// Wraps a reply in the XML declaration and a response root, the envelope used for every
        /// reply in these tests.
        /// </summary>
        private static string Reply(string body) => $"<?xml version=\"1.0\"?><response>{body}</response>";

        /// <summary>
        /// Binding a TcpListener to port 0 makes the OS pick a free loopback port, which is read
        /// and released so that HttpListener can take it.
        /// </summary>
        private static (HttpListener, int) Listen(Func<string, string, string> answer, ConcurrentQueue<string> requests)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            // The loop handles one request at a time on a background task until the listener
            // stops.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once listener.Stop() runs, and returning here ends the
                    // task.
                    try { context = listener.GetContext(); } catch { return; }
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // The body is queued before the reply is written, so the client has it
                    // recorded by the time the reply arrives.
                    requests.Enqueue(body);
                    var bytes = System.Text.Encoding.UTF8.GetBytes(answer(context.Request.Url!.AbsolutePath, body));
                    context.Response.OutputStream.Write(bytes);
                    context.Response.Close();
                }
            });
            return (listener, port);
        }

        [Fact]
        public void Collector_lists_the_users_each_letter_query_returns_and_drops_those_whose_details_fail()
        {
            var requests = new ConcurrentQueue<string>();
            var (listener, port) = Listen((path, body) =>
            {
                if (path == "/call-users")
                {
                    // Takes the single letter before the wildcard in the surname filter, so only
                    // the "d" and "s" queries return users (ids 1–2 and 3–4).
                    var letter = Regex.Match(body, "<surname value=\"(.)\\*\"").Groups[1].Value;
                    return letter switch
                    {
                        "d" => Reply("<call-users><userlinks call-user-id=\"1\"/><userlinks call-user-id=\"2\"/></call-users>"),
                        "s" => Reply("<call-users><userlinks call-user-id=\"3\"/><userlinks call-user-id=\"4\"/></call-users>"),
                        _ => Reply("<call-users/>"),
                    };
                }
                // The details reply depends on the id: 1 is an address in name-and-angle-bracket
                // form, 2 is a status error, 3 has two addresses and 4 has none.
                var id = Regex.Match(body, "call-user-id=\"(\\d)\"").Groups[1].Value;
                return id switch
                {
                    "1" => Reply("<userdetails><field type=\"FN\" value=\"Jane\"/><field type=\"EML\" value=\"Jane Doe &lt;Jane.Doe@old.example.com&gt;\"/></userdetails>"),
                    "2" => Reply("<status><value>404</value><text>no such user</text></status>"),
                    "3" => Reply("<userdetails><field type=\"EML\" value=\"sam@old.example.com\"/><field type=\"EML\" value=\"other@old.example.com\"/></userdetails>"),
                    _ => Reply("<userdetails><field type=\"FN\" value=\"NoMail\"/></userdetails>"),
                };
            }, requests);
            try
            {
                // The two comma-separated server names become two server elements in each query,
                // as checked further down.
                var configuration = new Configuration(false)
                {
                    ScalixConnectionProtocol = ConnectionProtocol.HTTP, ScalixServerAddress = "localhost", ScalixServerPort = port,
                    ScalixServerNames = "mail1,mail2", ScalixUsername = "admin", ScalixPassword = "secret", GMailTimeout = 10000,
                };
                var collector = new ScalixDomainItemsCollector(configuration, CancellationToken.None);
                long obtained = -1;
                // The event reports how many users were listed, and the test compares it with the
                // final count.
                collector.ItemsObtained += (_, e) => obtained = e.UsersObtained;

                var result = collector.GetDomainItems();

                // Sorting makes the check independent of the return order. Id 1 yields the address
                // from inside the angle brackets, id 3 its first address, and ids 2 and 4 are
                // absent.
                Assert.Equal(new[] { "Jane.Doe@old.example.com", "sam@old.example.com" }, result.Users.OrderBy(u => u));
                // Only the two listed users are counted, not the four ids the letter queries
                // returned.
                Assert.Equal(2, obtained);
                var queries = requests.Where(r => r.Contains("<call-users>")).ToList();
                // The collector sends one query per letter, a through z, and the check on "z*"
                // confirms that the last letter is included.
                Assert.Equal(26, queries.Count);
                Assert.All(queries, q => Assert.Contains("<server name=\"mail1\" /><server name=\"mail2\" />", q));
                Assert.Contains(queries, q => q.Contains("<surname value=\"z*\"/>"));
            }
            finally
            {
                // Stopping in finally makes GetContext throw, which ends the background loop even
                // when an assert fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// Invokes a non-public instance method by name on a ScalixService built from a default
        /// configuration. Invoke wraps exceptions in TargetInvocationException, so the inner one is
        /// rethrown to let Assert.Throws see the real type.
        /// </summary>
        private static object? Call(string method, params object[] args)
        {
            var service = new ScalixService(new Configuration(false));
            try { return typeof(ScalixService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(service, args); }
            catch (TargetInvocationException e) { throw e.InnerException!; }
        }

        [Fact]
        public void Status_replies_fail_with_value_and_text_unless_a_success_element_comes_first()
        {
            // A status reply with a value and a text throws ScalixExporterException, and the
            // message is built from both.
            var error = Assert.Throws<ScalixExporterException>(() =>
                Call("CheckStatus", Reply("<status><value>12</value><text>login failed</text></status>")));
            Assert.Equal("Export error: 12 - login failed", error.Message);

            // A success element before the status stops the error, and a reply with no status
            // element passes as well.
            Call("CheckStatus", Reply("<success/><status><value>12</value></status>"));
            Call("CheckStatus", Reply("<call-users/>"));
        }

        [Fact]
        public void User_details_take_the_first_address_and_mark_an_unreadable_one_as_not_available()
        {
            // FN and LN fill the forename and surname, and the first EML wins. The export name is
            // the whole address and the import name is the part before the @.
            var user = (BasicUser)Call("ParseUserDetailsXML", Reply(
                "<userdetails><field type=\"FN\" value=\"Jane\"/><field type=\"LN\" value=\"Doe\"/>" +
                "<field type=\"EML\" value=\"jane@old.example.com\"/><field type=\"EML\" value=\"j2@old.example.com\"/></userdetails>"))!;
            Assert.Equal(("Jane", "Doe", "jane@old.example.com", "jane@old.example.com", "jane"),
                (user.Forename, user.Surname, user.MailAddress, user.ExportUserName, user.ImportUserName));

            // An EML value that is not an address sets all three address fields to "N/A".
            var unreadable = (BasicUser)Call("ParseUserDetailsXML", Reply("<userdetails><field type=\"EML\" value=\"not an address\"/></userdetails>"))!;
            Assert.Equal(("N/A", "N/A", "N/A"), (unreadable.MailAddress, unreadable.ExportUserName, unreadable.ImportUserName));

            // Without a userdetails element the result is null, and text that is not XML also
            // gives null rather than an exception.
            Assert.Null(Call("ParseUserDetailsXML", Reply("<field type=\"EML\" value=\"jane@old.example.com\"/>")));
            Assert.Null(Call("ParseUserDetailsXML", "not xml"));
        }
    }
}
