/*
 * Signs in as the admin, inserts five notification rows whose user and customer columns place each
 * row inside or outside the admin's reach, then reads the list endpoint with different query
 * strings. Each query is checked by the set of messages it returns.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // Which notifications a user's list shows: everyone's, the user's customer's and the user's own,
    // narrowed by batch, project and kind, newest first.
    public class NotificationRuleTests(WebApiHost host) : IClassFixture<WebApiHost>
    {
        [PostgresFact]
        public async Task A_user_sees_everyones_the_customers_and_own_notifications_narrowed_by_the_filter()
        {
            var client = await host.SignedIn();
            var configurationId = host.AddBatch();
            // These SQL subqueries are pasted straight into the insert, so the rows point at the
            // signed-in admin's id and customer without a separate lookup.
            var admin = $@"(SELECT ""Id"" FROM ""AspNetUsers"" WHERE ""UserName"" = '{WebApiHost.AdminLogin}')";
            var customer = $@"(SELECT ""CustomerId"" FROM ""AspNetUsers"" WHERE ""UserName"" = '{WebApiHost.AdminLogin}')";
            host.Execute($@"
INSERT INTO Notifications (Level, UserId, CustomerId, ConfigurationId, Type, MetaType, Title, Message) VALUES
    (0, NULL, NULL, NULL, 0, 0, 'T', 'Everyone'),
    (1, NULL, {customer}, '{configurationId}', 0, 1, 'T', 'Customer batch'),
    (1, NULL, gen_random_uuid(), NULL, 0, 0, 'T', 'Other customer'),
    (2, {admin}, {customer}, NULL, 0, 3, 'T', 'Own'),
    (2, gen_random_uuid(), {customer}, NULL, 0, 0, 'T', 'Other user')");
            // The project id is read back from the batch's configuration row, so the projectId
            // filter can be checked against the same row the configurationId filter returns.
            var projectId = host.Scalar<Guid>($"SELECT ProjectId FROM Configurations WHERE Id = '{configurationId}'");

            // The messages are sorted before comparing, so the asserts check which rows come back
            // and not the order the API sends them in.
            async Task<string[]> Messages(string query) => (await client.GetFromJsonAsync<JsonElement>("/api/Notification" + query))
                .GetProperty("notifications").EnumerateArray().Select(n => n.GetProperty("message").GetString()).Order().ToArray();

            Assert.Equal(["Customer batch", "Everyone", "Own"], await Messages(""));
            Assert.Equal(["Customer batch"], await Messages($"?configurationId={configurationId}"));
            Assert.Equal(["Customer batch"], await Messages($"?projectId={projectId}"));
            // Only the row with MetaType 3 is expected for this type name.
            Assert.Equal(["Own"], await Messages("?types=AdminFlooderNotification"));
            // There are three visible rows. Of these, Own and Customer batch were inserted last,
            // so a limit of two keeps them and drops Everyone.
            Assert.Equal(["Customer batch", "Own"], await Messages("?maxCount=2"));
        }
    }
}
