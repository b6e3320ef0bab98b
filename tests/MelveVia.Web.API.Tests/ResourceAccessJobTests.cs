/*
 * Builds a second customer beside the signed-in admin's own customer. Each side gets its own
 * connection, batch and archive. A second admin is created through ASP.NET Identity and signs in
 * to create the other customer's connection, and that customer's project and batch are inserted
 * with SQL. The signed-in admin then tries to delete, read and lock both sides. The foreign
 * requests must be Forbidden and leave the data unchanged, while the admin's own requests must
 * pass.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.DataAccess.Models;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The resource checks of the started web API with the migration service: each id a request
    // maps (connection, archive, user, besides project and batch) must be of the caller's customer.
    public class ResourceAccessJobTests : IClassFixture<WebApiWithService>
    {
        /// <summary>
        /// Both created users get this password, and SignedIn uses it to log in as the other admin.
        /// </summary>
        private const string Password = "Other-Passw0rd-1";

        private readonly WebApiWithService _host;

        public ResourceAccessJobTests(WebApiWithService host) => _host = host;

        [PostgresFact]
        public async Task Another_customers_archive_connection_and_user_are_refused_while_the_callers_own_pass()
        {
            var client = await _host.SignedIn();
            var ownCustomer = _host.Scalar<Guid>($@"SELECT ""CustomerId"" FROM ""AspNetUsers"" WHERE ""UserName"" = '{WebApiHost.AdminLogin}'");
            var ownUser = await User(ownCustomer, "own-user@example.com", "User");
            // A new random customer id puts this system admin outside the caller's customer. Even
            // a system admin of that customer should stay out of the caller's reach.
            var otherAdmin = await User(Guid.NewGuid(), "other-admin@example.com", "SystemAdmin");
            var other = await _host.SignedIn("other-admin@example.com", Password);
            var settings = new { serverAddress = "imap.example.com", serverPort = 993, startTls = true, testUsername = "t", testPassword = "p" };
            var otherConnection = await Id(await other.PostAsJsonAsync("/api/ImapConnections", new { name = "Theirs", connectionType = 0, settings }));
            var ownConnection = await Id(await client.PostAsJsonAsync("/api/ImapConnections", new { name = "Ours", connectionType = 0, settings }));
            var ownBatch = _host.AddBatch();
            var ownArchive = Archive(ownBatch);
            // A single statement inserts the other customer's project and its batch through a CTE
            // and returns the configuration id.
            var otherBatch = _host.Scalar<Guid>($@"
WITH p AS (INSERT INTO Projects (Id, CustomerId, Domain, CreatedBy) VALUES (gen_random_uuid(), (SELECT ""CustomerId"" FROM ""AspNetUsers"" WHERE ""Id"" = '{otherAdmin}'), 'Theirs', '{otherAdmin}') RETURNING Id)
INSERT INTO Configurations (Id, ProjectId, Name, CreatedBy) SELECT gen_random_uuid(), p.Id, 'Batch', '{otherAdmin}' FROM p RETURNING Id");
            var otherArchive = Archive(otherBatch);

            // The configuration id belongs to the caller, but the archive belongs to the other
            // customer. The archive id is checked on its own, so matching the configuration is not
            // enough.
            var deleteOther = await client.DeleteAsync($"/api/Archive/delete-archive?configurationId={ownBatch}&archiveId={otherArchive}");
            var readOther = await client.GetAsync($"/api/ImapConnections/{otherConnection}");
            var lockOther = await client.PostAsJsonAsync("/api/AdminUser/lock-unlock-user", new { userId = otherAdmin.ToString(), enableLockout = true });
            var readOwn = await client.GetAsync($"/api/ImapConnections/{ownConnection}");
            var lockOwn = await client.PostAsJsonAsync("/api/AdminUser/lock-unlock-user", new { userId = ownUser.ToString(), enableLockout = true });
            var ownArchiveInfo = await client.GetAsync($"/api/Archive/get-archive-report-info?configurationId={ownBatch}&archiveId={ownArchive}");

            Assert.Equal(HttpStatusCode.Forbidden, deleteOther.StatusCode);
            // The count shows the refused delete left the archive row in place.
            Assert.Equal(1L, _host.Scalar<long>($"SELECT count(*) FROM Archives WHERE Id = {otherArchive}"));
            Assert.Equal(HttpStatusCode.Forbidden, readOther.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, lockOther.StatusCode);
            Assert.Equal(HttpStatusCode.OK, readOwn.StatusCode);
            Assert.Equal(HttpStatusCode.OK, lockOwn.StatusCode);
            // The assert only requires that the access check passed. The report call may still
            // return a status other than OK.
            Assert.NotEqual(HttpStatusCode.Forbidden, ownArchiveInfo.StatusCode);
        }

        /// <summary>
        /// Inserts an archive for the batch and returns the Id the database generates.
        /// </summary>
        private int Archive(Guid batchId) => _host.Scalar<int>($"INSERT INTO Archives (ConfigurationId, StartDate) VALUES ('{batchId}', now()) RETURNING Id");

        /// <summary>
        /// EnsureSuccessStatusCode throws on any non-success status, so a creation that failed
        /// stops the test here.
        /// </summary>
        private static async Task<int> Id(HttpResponseMessage created)
        {
            created.EnsureSuccessStatusCode();
            return (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
        }

        /// <summary>
        /// UserManager is resolved from a new DI scope because Identity registers it as scoped.
        /// Each result's Succeeded is asserted, so a rejected password or a missing role fails the
        /// test right away.
        /// </summary>
        private async Task<Guid> User(Guid customerId, string login, string role)
        {
            using var scope = _host.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<UserEntry>>();
            var user = new UserEntry { UserName = login, Email = login, FirstName = "First", LastName = "Last", CustomerId = customerId };
            Assert.True((await users.CreateAsync(user, Password)).Succeeded);
            Assert.True((await users.AddToRoleAsync(user, role)).Succeeded);
            return user.Id;
        }
    }
}
