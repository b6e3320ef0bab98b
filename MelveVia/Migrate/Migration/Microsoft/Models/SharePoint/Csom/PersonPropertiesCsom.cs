/*
 * Holds a person's display and account names, personal URL and a string-to-string profile property
 * map, which stays null until assigned.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class PersonPropertiesCsom
    {
        public string DisplayName { get; set; }
        public string AccountName { get; set; }
        public IDictionary<string, string> UserProfileProperties { get; set; }
        public string PersonalUrl { get; set; }
    }
}
