/*
 * Checks licence handling in two ways. The first goes through the host's registered
 * ILicenseManager and the check-license endpoint; with no licence tracker set, keys come back
 * refused and without licence data. The second runs LicenseValidator directly against hand-built
 * licences. Those cases compare a domain, an optional source platform and a fixed Office365
 * destination with one licence's domain, platform pair, expiry and seat counts.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Domain.License;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The licence rules the schedule, statistics and project jobs rest on: the licence server
    // refuses (no tracker is set), and a licence's data is checked against a migration.
    public class LicenseRuleTests(WebApiHost host) : IClassFixture<WebApiHost>
    {
        [PostgresFact]
        public void Without_the_licence_server_a_key_is_refused_and_not_applied_to_a_project()
        {
            // Resolved from the host's services so it runs as the program registers it.
            var manager = host.Services.GetRequiredService<ILicenseManager>();
            // A new batch supplies a real project id for the update and read calls.
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{host.AddBatch()}'");

            Assert.False(manager.CheckLicense("KEY-1").Success);
            // The update still returns a LicenseInfo, but no domain licence is attached to it.
            Assert.Null(manager.UpdateLicense(projectId, "KEY-1").LicenseInfo!.DomainLicense);
            // Reading the licence back gives an empty project id, so nothing was stored for the
            // project.
            Assert.Equal(Guid.Empty, manager.GetLicenseInfo(projectId).Value.ProjectId);
        }

        [PostgresFact]
        public async Task Without_the_licence_server_a_checked_key_has_no_licence_data()
        {
            var client = await host.SignedIn();

            // The request still gets 200; the failure shows only in the body's state and data.
            var response = await client.PostAsJsonAsync("/api/License/check-license", new { key = "KEY-2", domain = "example.com", destinationPlatform = 7 });

            var licence = await response.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // state arrives as the enum's number and is expected to be Undefined, while data is
            // JSON null.
            Assert.Equal((int)LicenseStatus.Undefined, licence.GetProperty("state").GetInt32());
            Assert.Equal(JsonValueKind.Null, licence.GetProperty("data").ValueKind);
        }

        [Fact]
        public void A_licence_covers_only_its_domain_its_unexpired_platforms_and_its_user_count()
        {
            var validator = new LicenseValidator();
            // The licence's single allowed pair is taken from the same maps that the platform
            // enums index.
            var google = PlatformDataConstants.ExportPlatformMap[MigrationPlatformExport.GoogleAppsMigration];
            var office = PlatformDataConstants.ImportPlatformMap[MigrationPlatformImport.Office365];
            // Builds a licence for example.com with 10 seats, a given number used, and one
            // platform pair expiring at the given tick count.
            LicenseInfo License(long expiryTicks, int used = 1) => new()
            {
                Key = "K",
                DomainLicense = new DomainLicenseData { Domain = "example.com", UsedCount = used, MaxCount = 10,
                    Platforms = [new PlatformData { Source = google, Destination = office, ExpiryTicks = expiryTicks }] }
            };
            var valid = License(DateTime.UtcNow.AddDays(1).Ticks);
            // Every check targets Office365, the destination of the licence's pair.
            LicenseStatus Check(string domain, MigrationPlatformExport? source, LicenseInfo license) =>
                validator.CheckLicense(domain, source, MigrationPlatformImport.Office365, license).Status;

            // Upper-case letters in the domain still match.
            Assert.Equal(LicenseStatus.Valid, Check("EXAMPLE.com", MigrationPlatformExport.GoogleAppsMigration, valid));
            // A null source is accepted as Valid.
            Assert.Equal(LicenseStatus.Valid, Check("example.com", null, valid));
            // A licence with no domain data is Undefined.
            Assert.Equal(LicenseStatus.Undefined, Check("example.com", null, new LicenseInfo { Key = "K" }));
            Assert.Equal(LicenseStatus.WrongDomain, Check("other.com", null, valid));
            // A source outside the licence's pair is Out.
            Assert.Equal(LicenseStatus.Out, Check("example.com", MigrationPlatformExport.Imap, valid));
            // A pair that expired a day ago is Out.
            Assert.Equal(LicenseStatus.Out, Check("example.com", null, License(DateTime.UtcNow.AddDays(-1).Ticks)));
            // Used equal to the maximum, 10 of 10, is already Out.
            Assert.Equal(LicenseStatus.Out, Check("example.com", null, License(DateTime.UtcNow.AddDays(1).Ticks, used: 10)));
        }
    }
}
