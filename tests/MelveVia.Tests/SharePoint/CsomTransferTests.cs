/*
 * Tests the CSOM service against a temporary folder root and a local HTTP listener on a free port.
 * Each test builds the service by reflection from an on-premises export configuration, and the
 * service reads its local root from an environment variable set beforehand. The listener serves
 * any page a test stores in _pages, keyed by request path. Every other request gets a link to
 * client_spsend.aspx under the team site. Dispose closes the listener before deleting the folder
 * it served from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using Xunit;

namespace MelveVia.Tests.SharePoint
{
    // The CSOM service against the CSOM stand-in (a site is a folder here): the import side makes
    // a folder and uploads a file into it, the export side reads the file back by its location.
    // An on-premises context first asks the site for its forms return address; a local listener
    // answers that probe, and the central administration pages set by a test.
    public class CsomTransferTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and
        /// listener.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("sp-csom-").FullName;
        private readonly HttpListener _site = new HttpListener();
        private readonly string _siteUrl;
        private readonly Dictionary<string, string> _pages = new Dictionary<string, string>();

        public CsomTransferTests()
        {
            // The variable is process-wide and is set here so it is in place before any test
            // creates the service.
            Environment.SetEnvironmentVariable("SHAREPOINT_LOCAL_ROOT", _root);
            // Binding port 0 lets the system pick a free port. The probe is stopped so that
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _siteUrl = $"http://localhost:{port}/sites/team";
            // The prefix covers the whole host, so the /_layouts and /_admin pages reach Answer as
            // well as the /sites/team probe.
            _site.Prefixes.Add($"http://localhost:{port}/");
            _site.Start();
            _site.BeginGetContext(Answer, null);
        }

        private void Answer(IAsyncResult result)
        {
            // Closing the listener still invokes the pending callback. Returning here skips
            // EndGetContext on a closed listener.
            if (!_site.IsListening) return;
            var context = _site.EndGetContext(result);
            // A path with no stored page, such as the site's own probe request, gets the anchor
            // whose href holds the return address.
            var body = Encoding.UTF8.GetBytes(_pages.TryGetValue(context.Request.Url.AbsolutePath, out var page)
                ? page
                : $"<a href=\"{_siteUrl}/client_spsend.aspx?data=1\">");
            context.Response.OutputStream.Write(body);
            context.Response.Close();
            // Only one request is pending at a time, so each answered request must re-arm the
            // listener for the next.
            _site.BeginGetContext(Answer, null);
        }

        public void Dispose()
        {
            _site.Close();
            Directory.Delete(_root, true);
        }

        // An on-premises export connection, so the context is opened with the resolver's
        // credentials and no token.
        private static Configuration OnPremiseExport(int retries = 0) => new Configuration
        {
            MigrationPlatform = MigrationPlatformExport.SharePoint2016,
            SharePointOnPremiseAdminNameExport = "admin",
            SharePointOnPremiseAdminPasswordExport = "password",
            SharePointOnPremiseDomainNameExport = "contoso",
            SharePointOnPremiseRetryCountExport = retries,
        };

        private static IOneDriveCsom CreateCsom(Configuration configuration)
        {
            // Export direction, so the resolver reads the *Export settings set by OnPremiseExport.
            var resolver = new ConfigurationResolver(configuration, Direction.Export);
            // The service is internal; the factory creates it the same way, from the resolver.
            var type = typeof(ConfigurationResolver).Assembly.GetType("OneDriveCsomService", true);
            // The service type is looked up by name in the resolver's assembly and given the
            // resolver as its only constructor argument.
            return (IOneDriveCsom)Activator.CreateInstance(type, resolver);
        }

        [Fact]
        public void A_file_uploaded_into_a_new_folder_is_read_back_from_its_location()
        {
            var csom = CreateCsom(OnPremiseExport());
            var site = _siteUrl;
            var bytes = Encoding.UTF8.GetBytes("quarterly figures");

            var library = csom.CreateDocumentLibrary(site, "Shared Documents", false, false);
            var folder = csom.CreateFolder(site, "Shared Documents/Reports");
            var document = new InternalDocument { FileName = "q1.txt", FileSize = bytes.Length };
            var uploaded = csom.UploadFileChunk(site, document, new MemoryStream(bytes), null,
                "Shared Documents/Reports/q1.txt", Guid.NewGuid(), null, null);

            Assert.NotNull(library);
            Assert.NotEqual(Guid.Empty, folder.UniqueId);
            Assert.EndsWith("/Shared Documents/Reports/q1.txt", uploaded.ServerRelativeUrl);

            // The download document carries only the server-relative URL the upload returned, so
            // the read depends on that location alone.
            var export = new InternalDocument { StreamLocation = uploaded.ServerRelativeUrl };
            using var stream = csom.DownloadFileFromSharePoint(site, export, UserType.User, null);
            using var reader = new StreamReader(stream);
            Assert.Equal("quarterly figures", reader.ReadToEnd());
        }

        [Fact]
        public void A_list_batch_that_fails_at_the_server_after_adding_an_item_is_not_sent_again()
        {
            // With two retries, a failed batch could be resent. Resending it would add the first
            // row again.
            var csom = CreateCsom(OnPremiseExport(retries: 2));
            var list = csom.CreateSharePointList(_siteUrl, "Mappings", false, 100, false, false);
            // The second row updates item 999, which the new list does not have, so the batch
            // fails after the first row is added.
            var batch = new List<List<KeyValuePair<string, string>>>
            {
                new() { new("Title", "new") },
                new() { new("ID", "999"), new("Title", "gone") },
            };

            Assert.ThrowsAny<Exception>(() => csom.BulkInsertListItems(_siteUrl, list.Id, batch, true));
            // Exactly one item means the retries did not add the "new" row a second time.
            Assert.Single(csom.ReadListItems(_siteUrl, list.Id, new List<string> { "Title" }));
        }

        // The central administration pages of a farm with one team site collection that has no
        // groups: its groups and users pages carry no searchGroups table.
        [Fact]
        public void A_site_collection_whose_pages_have_no_groups_table_is_still_listed_as_a_team_site()
        {
            var root = _siteUrl.Substring(0, _siteUrl.IndexOf("/sites/"));
            // The hr site is listed with a trailing slash, and the final assertion expects it
            // without one.
            _pages["/_layouts/15/User.aspx"] = "<table id='searchGroups'><tr><th>Id</th><th>Url</th></tr>"
                + $"<tr id='7' data-initialpermission='true'><td>7</td><td>{root}/sites/hr/</td></tr></table>";
            _pages["/_admin/SiteCollectionGroups.aspx"] = "<div class='rscol'>There are no groups.</div>";
            _pages["/_admin/SiteCollectionUsers.aspx"] = "<table id='UsersInRolesTable'><tr><th>Users</th></tr></table>";
            var configuration = OnPremiseExport();
            configuration.SharePointOnPremiseCentralAdministrationUrlExport = root;
            var service = new SharePointOnPremiseAdminService(configuration, CreateCsom(configuration));

            var users = service.GetUsersList(_siteUrl);

            Assert.Equal(new[] { root + "/sites/hr" }, service.GetTeamSites(users).Select(t => t.ExportName));
        }
    }
}
