// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: user profiles. There is no profile service behind the store: a person's profile is what their
// personal site tells (its owner and its URL), and creating personal sites makes them under "personal/" on the
// tenant's "-my" host (or under the context's folder).
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PersonProperties : ClientObject
    {
        private readonly string _accountName;

        internal PersonProperties(ClientRuntimeContext context, string accountName) : base(context)
        {
            _accountName = accountName;
        }

        public string AccountName { get; private set; }

        public string DisplayName { get; private set; }

        public string PersonalUrl { get; private set; }

        public Dictionary<string, string> UserProfileProperties { get; private set; }

        internal override void Fetch()
        {
            var login = SpSites.NormalizeLogin(_accountName);
            foreach (var site in SpSites.TenantScopes(Context).SelectMany(scope => SpSites.SiteCollectionsUnder(scope.Server, scope.Url)))
            {
                var record = site.Site();
                if (record.Template?.StartsWith("SPSPERS", StringComparison.OrdinalIgnoreCase) != true)
                {
                    continue;
                }

                var owner = record.Principals.FirstOrDefault(p => p.Id == record.OwnerId);
                if (owner == null || !(string.Equals(owner.LoginName, login, StringComparison.OrdinalIgnoreCase) || string.Equals(owner.Email, _accountName, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                AccountName = owner.LoginName;
                DisplayName = owner.Title;
                PersonalUrl = site.AbsoluteUrl + "/";
                UserProfileProperties = new Dictionary<string, string>
                {
                    ["AccountName"] = owner.LoginName,
                    ["PreferredName"] = owner.Title,
                    ["WorkEmail"] = owner.Email ?? string.Empty,
                    ["PersonalSpace"] = site.Url + "/",
                };
                ServerObjectIsNull = false;
                return;
            }

            AccountName = DisplayName = PersonalUrl = null;
            UserProfileProperties = new Dictionary<string, string>();
            ServerObjectIsNull = true;
        }
    }

    public class PeopleManager : ClientObject
    {
        public PeopleManager(ClientRuntimeContext context) : base(context)
        {
        }

        public PersonProperties GetPropertiesFor(string accountName) => new PersonProperties(Context, accountName);
    }

    public class ProfileLoader : ClientObject
    {
        private ProfileLoader(ClientRuntimeContext context) : base(context)
        {
        }

        public static ProfileLoader GetProfileLoader(ClientRuntimeContext context) => new ProfileLoader(context);

        /// <summary>Creates the personal site of each email address that has none yet.</summary>
        public void CreatePersonalSiteEnqueueBulk(string[] emailIDs)
        {
            Context.Enqueue(() =>
            {
                foreach (var email in emailIDs ?? Array.Empty<string>())
                {
                    var (server, url) = SpSites.PersonalSite(Context, email);
                    SpSites.CreateSiteCollection(server, url, email, "SPSPERS#10", SpSites.NormalizeLogin(email), false);
                }
            });
        }
    }
}
