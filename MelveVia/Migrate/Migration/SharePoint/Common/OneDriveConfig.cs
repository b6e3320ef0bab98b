/*
 * Adds the account address to the base settings. The address is derived from the trimmed
 * import/export name, the domain and the site flag, and is exposed both as the plain address and
 * in SharePoint Online user-id form.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

    public class OneDriveConfig : OneDriveConfigBase, IOneDriveConfig
    {
        public OneDriveConfig(string domainName, string importOrExportName, bool isSitesMigration) : base(domainName, importOrExportName, isSitesMigration)
        {

        }

        public string SharePointUserId
        {
            get
            {

                // Recomputed on every read. A name that fails the email check gives empty rather
                // than reaching the id conversion.
                string userName = AsUserEmailHelper.ImportExportAsEmailAddress(_importOrExportName, DomainName, IsTeamSite);
                return StringUtil.IsValidEmail(userName) ? OneDriveHelper.SharePointOnlineUserId(userName) : string.Empty;
            }
        }

        public string UserEmail
        {
            get
            {
                string userName = AsUserEmailHelper.ImportExportAsEmailAddress(_importOrExportName, DomainName, IsTeamSite);
                return StringUtil.IsValidEmail(userName) ? userName : string.Empty;
            }
        }

        public override string ToString()
        {
            // Newtonsoft writes public properties, so serialising evaluates SharePointUserId and
            // UserEmail. Protected fields such as _importOrExportName are not written.
            return JsonConvert.SerializeObject(this);
        }
    }
