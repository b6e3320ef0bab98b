/*
 * Runs the request and settings validators directly, without the web host, and checks the property
 * paths their errors are reported on. The create-request validator is built around the IMAP
 * settings validator. One Validate call therefore reports both the request's own errors and the
 * settings' errors, the latter under names prefixed with Settings. The Microsoft 365 validator is
 * checked on its own for plan-dependent URL fields.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The rules a connection's request passes before the connection is stored: the request's own
    // (name, side) and the platform settings' (required fields, formats, plan-dependent fields).
    public class ConnectionRuleTests
    {
        /// <summary>
        /// TestPassword is left empty; the cases below vary only the server and the user.
        /// </summary>
        private static ImapConnectionSettingsDto Imap(string server, string user) => new() { ServerAddress = server, ServerPort = 993, StartTls = true, TestUsername = user, TestPassword = "" };

        [Fact]
        public void A_create_request_needs_a_name_a_known_side_and_settings_that_pass_their_platforms_rules()
        {
            var validator = new CreateImapConnectionRequestValidator(new ImapConnectionSettingsValidator());
            // The side is cast from an int, so values outside the enum, such as 8, can be sent.
            CreatePlatformConnectionRequest<ImapConnectionSettingsDto> Request(string name, int side, ImapConnectionSettingsDto settings) => new() { Name = name, ConnectionType = (PlatformConnectionType)side, Settings = settings };

            Assert.True(validator.Validate(Request("Mail", 0, Imap("imap.example.com", "tester@example.com"))).IsValid);
            Assert.Contains(validator.Validate(Request("", 0, Imap("imap.example.com", "tester"))).Errors, e => e.PropertyName == "Name");
            Assert.Contains(validator.Validate(Request("Mail", 8, Imap("imap.example.com", "tester"))).Errors, e => e.PropertyName == "ConnectionType");
            // Settings errors surface with the Settings. prefix; here the address imap_server is
            // refused.
            Assert.Contains(validator.Validate(Request("Mail", 0, Imap("imap_server", "tester"))).Errors, e => e.PropertyName == "Settings.ServerAddress");
            // A plus sign in the test user name raises no error on that field. Other fields are
            // not checked by this assertion.
            Assert.DoesNotContain(validator.Validate(Request("Mail", 0, Imap("imap.example.com", "test+er"))).Errors, e => e.PropertyName == "Settings.TestUsername");
        }

        [Fact]
        public void Microsoft_365_settings_take_exchange_urls_only_on_the_imap_plan()
        {
            var validator = new Microsoft365ConnectionSettingsValidator();
            // One value fills both Exchange URL fields, so each case sets both or neither.
            Microsoft365ConnectionSettingsDto Settings(O365Plan plan, string? ews) => new() { AdminUsername = "admin@example.com", DomainName = "example.com", TestUsername = "user@example.com", Plan = plan, AutodiscoveryServiceUrl = ews, DirectExchangeEwsUrl = ews };

            Assert.True(validator.Validate(Settings(O365Plan.Default, null)).IsValid);
            Assert.True(validator.Validate(Settings(O365Plan.IMAP, "https://mail.example.com/EWS/Exchange.asmx")).IsValid);
            // On the IMAP plan the direct EWS URL is required, and an /owa URL is refused as well.
            Assert.Contains(validator.Validate(Settings(O365Plan.IMAP, null)).Errors, e => e.PropertyName == "DirectExchangeEwsUrl");
            Assert.Contains(validator.Validate(Settings(O365Plan.IMAP, "https://mail.example.com/owa")).Errors, e => e.PropertyName == "DirectExchangeEwsUrl");
            // On the default plan a supplied URL is refused, and the error is reported on
            // AutodiscoveryServiceUrl.
            Assert.Contains(validator.Validate(Settings(O365Plan.Default, "https://mail.example.com/EWS/Exchange.asmx")).Errors, e => e.PropertyName == "AutodiscoveryServiceUrl");
        }
    }
}
