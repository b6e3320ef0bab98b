using System.Reflection;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Common
{
    public class VersionHelper
    {
        //This URL is for release builds
        public const string RELEASE_MSI_DOWNLOAD_URL = "https://downloads.example/releases/MelveVia-Migrate-{0}{1}.exe";
        //Beta builds
        public const string BETA_MSI_DOWNLOAD_URL = "https://downloads.example/beta/{0}.{1}/MelveVia-Migrate-{2}{3}{4}.exe";
        
        public const string SECONDARY_SERVICE_MIN_VERSION="3.12.1.0";

        /// <summary>
        /// Auto upgrade has a higher floor than upgrade in general, so 4.7.6 up to just below 4.8
        /// can only upgrade manually.
        /// </summary>
        private static readonly Version minVersionSupportedAutoUpgrade = new Version(4, 8, 0, 0);
        //MinVersionSupportedUpgrade is the minimum  version that supports both auto and manual upgrade
        private static readonly Version minVersionSupportedUpgrade = new Version(4, 7, 6);
        
        /// <summary>
        /// PublicationOnly may run the factory on several threads at once, keeping the first
        /// result; that is harmless because every run returns the same assembly.
        /// </summary>
        private static readonly Lazy<Assembly> AppAssemblyLazy = new Lazy<Assembly>(() => Assembly.GetExecutingAssembly(), LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Returns the minimum supported auto upgrade version represented as System.Version.
        /// </summary>
        public static Version MinVersionSupportedAutoUpgrade => minVersionSupportedAutoUpgrade;

        /// <summary>
        /// Minimum version that supports both auto and manual upgrade.
        /// </summary>
        public static Version MinVersionSupportedUpgrade => minVersionSupportedUpgrade;

        public static string GetCloudMigratorVersionName()
        {
            return "MelveVia Migrate";
        }

        /// <summary>
        /// The product's folder under the common application data (its logs are kept there).
        /// </summary>
        public static string GetCloudMigratorAppFolder()
        {
            return "MelveVia";
        }

        /// <summary>
        /// The download address of this version's installer.
        /// </summary>
        public static string BuildInstallerUrl()
        {
            return string.Format(RELEASE_MSI_DOWNLOAD_URL, GetAppVersionString(), string.Empty);
        }

        /// <returns>The current version of the MelveVia Migrate binary as a System.Version object</returns>
        /// <exception cref="Exception">if and something went wrong retrieving the version</exception>
        public static Version GetAppVersion()
        {
            // The assembly version can be null when none is recorded, in which case
            // GetAppVersionString throws.
            return AppAssemblyLazy.Value.GetName().Version;
        }

        /// <returns>The current App Version number as a properly formatted user agent string</returns>
        public static string GetUserAgent()
        {
            return "CloudMigrator-" + GetAppVersionString();
        }

        /// <returns>The current App Version number as a properly formatted Agent string</returns>
        public static string GetServiceUserAgent()
        {
            return "CloudMigratorMigrationService-" + GetAppVersionString();
        }

        public static string GetAppVersionString()
        {
            return GetAppVersion().ToString();
        }

        public static string GetInfoAppVersionString()
        {
            AssemblyInformationalVersionAttribute? versionAttribute = Attribute.GetCustomAttribute(AppAssemblyLazy.Value, typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;
            // Assemblies built without an informational version attribute report "Unknown" instead
            // of throwing.
            if (versionAttribute == null) return "Unknown";
            return versionAttribute.InformationalVersion;
        }

        /// <returns>The user agent to use for SharePoint throttling calls(transfers)</returns>
        public static string SharePointThrottleUserAgent()
        {
            string agent = "|NonInteractive";

            return $"ISV|RenriRex|CloudMigrator/{GetAppVersionString()}{agent}";
        }
    }   
    
    /// <summary>
    /// Matches whole strings against file-style patterns where * is any run of characters and ? is
    /// exactly one.
    /// </summary>
    public class WildcardRegex : Regex
    {
        public WildcardRegex(string wildcardPattern, RegexOptions options = RegexOptions.None)
            : base(WildcardToRegex(wildcardPattern), options)
        {
        }

        private static string WildcardToRegex(string wildcardPattern)
        { 
            // Escape turns * into \* and ? into \?, so the replacements only touch wildcard
            // characters and every other character matches literally. Anchors force a whole-string
            // match: "*.txt" becomes ^.*\.txt$, which accepts "a.txt" but not "a.txt.bak".
            return "^" + System.Text.RegularExpressions.Regex.Escape(wildcardPattern)
                .Replace(@"\*", ".*")
                .Replace(@"\?", ".") + "$";
        }
    }
    
} // namespace MelveVia.Migrate.Common
