/*
 * Tests archive stub rehydration against an HttpListener on a free local port that stands in for
 * the archive service. The listener records each JSON request. A request to /api/recon for
 * ArchiveId "archive-1" gets a base64 zip holding the message; any other request gets an error
 * list. Three stubs are sent through: one that the service knows, one that it rejects, and one
 * with no archive id, which is never sent at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json.Linq;
using MelveVia.Tests.Programs;
using Xunit;

namespace MelveVia.Tests.Engine
{
    // An archive stub (a PST or Exchange item whose body the archive holds) is exported as the
    // archive service gives it back, asked for by the stub's saveset and archive ids; when the
    // service can't give it, the stub as archived is exported.
    public class ArchiveStubRehydrationTests
    {
        private const string Message = "Subject: Full copy\r\nMessage-ID: <full@archive>\r\n\r\nThe whole body.\r\n";

        [Fact]
        public void A_stub_is_rehydrated_by_its_saveset_and_archive_ids_and_falls_back_to_the_archived_copy()
        {
            // Filled by the listener task and read only after each rehydration call has returned.
            var requests = new List<JObject>();
            using var listener = new HttpListener();
            var url = $"http://127.0.0.1:{ServiceControllerProcess.FreePort()}/";
            listener.Prefixes.Add(url);
            listener.Start();
            // The service answers in the JSON form its client reads (camelCase).
            var serving = Task.Run(() =>
            {
                // The loop ends once Stop makes GetContext throw HttpListenerException.
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                    var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    requests.Add(request);
                    // Only this path and archive id get the message; anything else gets the error
                    // answer.
                    var known = context.Request.Url!.AbsolutePath == "/api/recon" && (string)request["ArchiveId"] == "archive-1";
                    var answer = known
                        ? new JObject { ["dataType"] = "MAILTEMPL", ["data"] = Convert.ToBase64String(Zip(("item.eml", Message), ("log.txt", "ok"))) }
                        : new JObject { ["errors"] = new JArray(new JObject { ["type"] = "NotFound", ["description"] = "no such saveset" }) };
                    var body = Encoding.UTF8.GetBytes(answer.ToString());
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });

            // The saveset id is sent as ExArchiveSignature, as the asserts below check.
            var stub = Properties(("Saveset ID", "saveset-9"), ("Archive ID", "archive-1"));
            var bytes = StubRehydrationShared.RehyrateA2AStub("alice", url, "api-key", 10000, 0, stub, "IPM.Note.EnterpriseVault.Shortcut", StubArchiveType.EV);

            // The zip holds a log entry as well, but the result is exactly the .eml entry's text.
            Assert.Equal(Message, Encoding.ASCII.GetString(bytes));
            var sent = Assert.Single(requests);
            Assert.Equal("saveset-9", (string)sent["ExArchiveSignature"]);
            Assert.Equal("api-key", (string)sent["ApiKey"]);

            // The service's error answer and an item that carries no archive id both leave the
            // archived copy to be exported.
            Assert.Null(StubRehydrationShared.RehyrateA2AStub("alice", url, "api-key", 10000, 0,
                Properties(("Saveset ID", "saveset-9"), ("Archive ID", "archive-2")), "IPM.Note.EnterpriseVault.Shortcut", StubArchiveType.EV));
            // A stub with no Archive ID returns null without any request, which is why the count
            // stays at 2.
            Assert.Null(StubRehydrationShared.RehyrateA2AStub("alice", url, "api-key", 10000, 0,
                Properties(("Saveset ID", "saveset-9")), "IPM.Note", StubArchiveType.EV));
            Assert.Equal(2, requests.Count);
            // Stopping the listener ends the serving task, and waiting makes sure it finishes
            // before the listener is disposed.
            listener.Stop();
            serving.Wait();
        }

        /// <summary>
        /// Builds named string properties that all share one property set GUID, in the shape the
        /// stub reader looks up by name.
        /// </summary>
        private static List<ExtendedMapiProperty> Properties(params (string Name, string Value)[] values)
        {
            var properties = new List<ExtendedMapiProperty>();
            foreach (var (name, value) in values)
            {
                properties.Add(new ExtendedMapiProperty
                {
                    PropertyName = new ExtendedMapiPropertyName { Guid = "d0f41a15-9e91-d111-84e6-0000f877d428", Name = name, Type = "String" },
                    Value = value,
                });
            }

            return properties;
        }

        private static byte[] Zip(params (string Name, string Content)[] entries)
        {
            using var buffer = new MemoryStream();
            // leaveOpen keeps the buffer usable after the archive is disposed; the archive writes
            // its central directory on disposal, so ToArray must come after this block.
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                foreach (var (name, content) in entries)
                {
                    // Disposing the writer closes each entry before the next one is created, since
                    // a ZipArchive in Create mode allows only one open entry at a time.
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(content);
                }
            }

            return buffer.ToArray();
        }
    }
}
