namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// The constants that the SharePoint and OneDrive parts (014, 018, 021) read: the
    /// Migration API package's file names and blob metadata, list item field names, and the
    /// separators and prefixes of site addresses.
    /// </summary>
    public static partial class Constants
    {
        public const char WEB_URL_PATH_SEPARATOR = '/';
        public const string WEB_URL_PATH_SEPARATOR_STRING = "/";
        public const char DOT_CHAR = '.';
        public const string EQUAL_SIGN = "=";
        public const string DOUBLE_QUOTE = "\"";
        /// <summary>
        /// Stands in for an empty first or last name, which a site user cannot have.
        /// </summary>
        public const string SPACE_PLACEHOLDER = " ";
        /// <summary>
        /// The characters of a sub-site's name that become spaces in its web address.
        /// </summary>
        public const string SUB_TEAM_SITE_REPLACE_UNDERSCORE = "_";

        public const string MICROSOFT_TEAM_SITE_URL_PREFIX = "/teams/";
        public const string SHAREPOINT_UNIFIEDGROUP_SITE_URL_PREFIX = "/sites/";
        public const string SHAREPOINT_CLAIM_IDENTITY_I_PREFIX = "i:0#.f|membership|";

        public const string UNIQUE_ID = "UniqueId";
        public const string FILE_REF = "FileRef";
        public const string FILE_LEAF_REF = "FileLeafRef";
        public const string SITE_PAGES_FOLDER_NAME = "SitePages";

        public const string ManifestFileName = "Manifest.xml";
        public const string SystemDataFileName = "SystemData.xml";
        public const string UserGroupMapFileName = "UserGroup.xml";
        public const string RequirementsFileName = "Requirements.xml";
        public const string ExportSettingsFileName = "ExportSettings.xml";

        public static class Reporting
        {
            public const string LOG_MANIFEST_EXTENSION = ".xml";
            public const string USER_GROUP_MAP_EXTENSION = ".txt";
        }

        public static class Migration
        {
            public static class Azure
            {
                /// <summary>
                /// The blob metadata key under which an encrypted blob carries its initialization
                /// vector.
                /// </summary>
                public const string INITIALIZATION_VECTORS = "IV";
                public const string CONTAINER_NAME_METADATA = "{0}-meta";
                public const string CONTAINER_NAME_DATA = "{0}-data";
            }
        }

        /// <summary>
        /// The scopes of an on-premises sharing link's ACL item.
        /// </summary>
        public static class OnPremiseSharingLink
        {
            public const string SCOPE_ANONOUSE = "anonymous";
            public const string SCOPE_USERS = "users";
            public const string SCOPE_EXTERNAL_USERS = "externalUsers";
            public const string SCOPE_ORGANIZATION = "organization";
        }
    }
}
