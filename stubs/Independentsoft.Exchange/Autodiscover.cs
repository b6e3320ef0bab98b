// Stand-in for Independentsoft.Exchange.Autodiscover (the Exchange Autodiscover client of
// Independentsoft.Exchange), which no registry serves. Like the Service, it talks to no server: its
// URL names the folder of a local mailbox store (see LocalStore), and the web-services URL it
// discovers for a user is that same store.
using System.Net;

namespace Independentsoft.Exchange.Autodiscover
{
    public class AutodiscoverService
    {
        private readonly string _url;

        public AutodiscoverService(string url, ICredentials credentials)
        {
            _url = url;
            Credentials = credentials;
        }

        public ICredentials Credentials { get; }

        public RequestServerVersion RequestServerVersion { get; set; }

        public bool AllowAutoRedirect { get; set; }

        public string AccessToken { get; set; }

        public OutlookProvider AutodiscoverOutlookProvider(string emailAddress)
        {
            var url = StoreUrl();
            return new OutlookProvider { Account = new Account { ExchangeProtocol = new ExchangeProtocol { ExchangeWebServiceUrl = url } } };
        }

        public GetUserSettingsResponse GetUserSettings(string emailAddress, IList<UserSettingName> settings)
        {
            var url = StoreUrl();
            var known = new Dictionary<UserSettingName, string>
            {
                [UserSettingName.InternalEwsUrl] = url,
                [UserSettingName.ExternalEwsUrl] = url,
                [UserSettingName.IsExternalEwsAvailable] = "true",
                [UserSettingName.OutlookTimeZone] = TimeZoneInfo.Local.Id,
            };
            var response = new UserResponse { ErrorCode = ErrorCode.NoError, UserSettings = new UserSettings() };
            foreach (var name in settings.Where(known.ContainsKey))
            {
                response.UserSettings.Add(new UserSetting { Name = name, Value = known[name] });
            }
            return new GetUserSettingsResponse { UserResponses = new List<UserResponse> { response } };
        }

        /// <summary>The store's URL; a URL that names no folder here fails as an unreachable server would.</summary>
        private string StoreUrl()
        {
            var root = LocalStore.ResolveRoot(_url);
            if (!Directory.Exists(root))
            {
                throw new WebException("No mailbox store at '" + _url + "'.", WebExceptionStatus.ConnectFailure);
            }
            return _url;
        }
    }

    public enum ErrorCode { NoError, RedirectAddress }

    public enum UserSettingName { InternalEwsUrl, ExternalEwsUrl, CasVersion, ExternalEwsVersion, OutlookTimeZone, IsExternalEwsAvailable }

    public class OutlookProvider
    {
        public Account Account { get; set; }
    }

    public class Account
    {
        public ExchangeProtocol ExchangeProtocol { get; set; }
    }

    public class ExchangeProtocol
    {
        public string ExchangeWebServiceUrl { get; set; }
    }

    public class GetUserSettingsResponse
    {
        public IList<UserResponse> UserResponses { get; set; } = new List<UserResponse>();
    }

    public class UserResponse
    {
        public ErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string RedirectTarget { get; set; }

        public UserSettings UserSettings { get; set; }
    }

    /// <summary>The settings returned for a user, found by name (null when not returned).</summary>
    public class UserSettings : List<UserSetting>
    {
        public UserSetting this[UserSettingName name] => this.FirstOrDefault(s => s.Name == name);
    }

    public class UserSetting
    {
        public UserSettingName Name { get; set; }

        public string Value { get; set; }
    }
}
