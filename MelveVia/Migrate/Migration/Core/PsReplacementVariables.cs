/*
 * Supplies the token strings that PowerShell script templates use and the values that replace
 * them, plus regexes for finding keywords, numbers, variables, tokens and comments in script text.
 * GetReplacementVariables reads either the import or the export settings from Configuration, can
 * load a certificate file as base64, and adds per-user values when a user is given. The regexes
 * live in static fields set up once by the static constructor. Keywords is built from the private
 * command list by InitKeywords, which must run after that list exists. All state is static and
 * shared by every caller.
 */
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Core
{
    public class PsReplacementVariables
    {
        #region User Module PS Script Tokens

        /// <summary>
        /// Each token has the form [!name], which is what the Replacements regex matches; a
        /// template containing "[!admin-email]" gets the value paired with AdminEmail.
        /// </summary>
        public const string AdminEmail = "[!admin-email]";
        public const string AdminPassword = "[!admin-password]";
        public const string AdminDomain = "[!admin-domain]";
        public const string AdminHostName = "[!admin-hostname]";
        public const string AdminSharepointUrl = "[!admin-sharepoint-url]";

        public const string AppId = "[!app-id]";
        public const string Organization = "[!organization]";
        public const string CertificatePassword = "[!certificate-password]";
        public const string CertificateString = "[!certificate-base64-string]";

        public const string UserExportName = "[!user-exportname]";
        public const string UserImportName = "[!user-importname]";
        public const string UserPassword = "[!user-password]";
        public const string UserGivenName = "[!user-givenname]";
        public const string UserFamilyName = "[!user-familyname]";
        public const string UserType = "[!user-type]";

        public const string ExchangeScript = "[!ps-exchange-script]";
        public const string PSRunspace = "[!ps-runspace]";

        public const string ObjectId = "[!object-id]";

        public const string ValidateSSLCertificates = "[!validate-ssl-certificates]";

        #endregion

        #region Powershell Syntax Strings

        /// <summary>
        /// Backing fields for the public regex properties; any caller can replace one through its
        /// setter, and every later reader in the process sees the change.
        /// </summary>
        private static Regex keywords;
        private static Regex numbers;
        private static Regex variables;
        private static Regex replacementVariables;
        private static Regex comments;
        /// <summary>
        /// InitKeywords turns these command names into the Keywords alternation; as a static field
        /// initializer, this list is filled before the static constructor body runs.
        /// </summary>
        private static List<string> psCommands = new List<string>
        {
            "New-Alias", "New-Object", "New-PSDrive", "New-PSSession", "New-PSSessionConfigurationFile",
            "New-PSSessionOption", "New-PSTransportOption", "New-Variable", "New-WebServiceProxy", "New-WinEvent",
            "National", "Connect-ExchangeOnline", "Get-EXORecipient", "Get-EXOMailboxPermission",
            "Get-EXOMailboxFolderPermission", "Get-EXODistributionGroupMember", "Get-InboxRule",
            "Invoke-WebRequest", "Invoke-RestMethod", "ConvertTo-Json", "Out-File", "Set-Content",
            "Start-Job", "Get-Job", "Receive-Job", "Wait-Job", "Remove-Job", "Start-Sleep"
        };

        #endregion

        #region Powershell Script Default Values

        /// <summary>
        /// Public and writable, so a change made by any code affects every later reader.
        /// </summary>
        public static string UsageLocationDefaultValue = "User.UsageLocation = \"US\"";
        /// <summary>
        /// The backticks are PowerShell's escape for a double quote inside a double-quoted string.
        /// </summary>
        public static string SubscriptionSkuDefaultValue = "`\"SPE_E5`\"";

        #endregion

        /// <summary>
        /// Initial set of constants.
        /// </summary>
        static PsReplacementVariables()
        {
            // Matches whole digit runs only: "x 42" yields 42, while "abc123" yields nothing,
            // since there is no word boundary between c and 1.
            Numbers = new Regex(@"\b(\d+)\b", RegexOptions.Compiled);
            // Captures $ and the word characters after it, so "$user.Name" yields "$user".
            Variables = new Regex(@"(\$\w+)", RegexOptions.Compiled);
            // The lazy match stops at the first ], so "[!app-id] [!organization]" gives two
            // matches rather than one spanning both.
            Replacements = new Regex(@"(\[\!.*?\])", RegexOptions.Compiled);
            // Takes everything from a # to the end of its line, since . does not match a newline.
            Comments = new Regex(@"(#.*)", RegexOptions.Compiled);
            // Runs last, after the list field is set, so the keyword pattern includes every
            // command.
            InitKeywords();
        }

        public static Regex Keywords
        {
            get { return keywords; }
            set { keywords = value; }
        }

        public static Regex Numbers
        {
            get { return numbers; }
            set { numbers = value; }
        }

        public static Regex Variables
        {
            get { return variables; }
            set { variables = value; }
        }

        public static Regex Replacements
        {
            get { return replacementVariables; }
            set { replacementVariables = value; }
        }

        public static Regex Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        /// <summary>
        /// Retrieves the set of *known* replacement variables.  The values will be evaluated
        /// at the time of the call.
        /// </summary>
        /// <param name="configuration">Tool configuration.</param>
        /// <param name="user">User details.</param>
        /// <param name="import">Whether or not this is an import operation.</param>
        /// <returns>List of replacement variables for use in script generation.</returns>
        public static List<NameValueStringPair> GetReplacementVariables(Configuration configuration, UserConfiguration user, bool import = true)
        {
            // Built fresh on each call, so callers may change the returned pairs without affecting
            // other callers.
            List<NameValueStringPair> values = new List<NameValueStringPair>();

            // Import reads the plain configuration fields and export reads the matching Export
            // fields; both branches add the same token names.
            if (import)
            {
                // The certificate pair is added only for Exchange Online; otherwise
                // [!certificate-base64-string] has no pair in the list.
                if (configuration.IsExchangeOnline(import))
                {
                    // An empty path or null file data throws before anything is encoded; the file
                    // bytes are base64-encoded and then PowerShell-escaped.
                    ThrowIf.Argument.IsEmpty(configuration.MicrosoftGraphPfxCertificatePath, "Missing Microsoft Graph PFX certificate path.");
                    var certificate = CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePath);
                    ThrowIf.Argument.IsNull(certificate, "Microsoft Graph PFX certificate should not be null.");
                    var certificateString = Convert.ToBase64String(certificate);
                    values.Add(new NameValueStringPair() { Name = CertificateString, Value = StringUtil.EscapePs(certificateString) });
                }

                // The admin email value is stored unescaped, unlike the other admin values, and is
                // overwritten by the user's name further down when a user is given.
                values.Add(new NameValueStringPair() { Name = AdminEmail, Value = configuration.ExchangeWsAdminName });
                // AdminDomain is added twice: first the full domain, then the part before the
                // first dot, so "corp.example.com" gives "corp" and a name without a dot is used
                // whole. A null certificate password becomes empty before escaping.
                values.AddRange(new List<NameValueStringPair>
                {
                    new NameValueStringPair() { Name = AdminHostName, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminName) },
                    new NameValueStringPair() { Name = AdminPassword, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminPassword) },
                    new NameValueStringPair() { Name = AppId, Value = StringUtil.EscapePs(configuration.MicrosoftGraphClientId) },
                    new NameValueStringPair() { Name = Organization, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainName) },
                    new NameValueStringPair() { Name = CertificatePassword, Value = StringUtil.EscapePs(configuration.MicrosoftGraphPfxCertificatePassword ?? string.Empty) },
                    new NameValueStringPair() { Name = AdminDomain, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainName) },
                    new NameValueStringPair() { Name = AdminDomain, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainName.IndexOf('.') > -1 ? configuration.ExchangeWsDomainName.Substring(0, configuration.ExchangeWsDomainName.IndexOf('.')) : configuration.ExchangeWsDomainName) },
                    new NameValueStringPair() { Name = AdminSharepointUrl, Value = StringUtil.EscapePs(configuration.SharePointAdminUrl) }
                });
            }
            else
            {
                var adminEmail = values.FirstOrDefault(c => c.Name.Equals(AdminEmail));
                if (adminEmail != null)
                {
                    adminEmail.Value = configuration.ExchangeWsAdminNameExport;
                }

                // Same certificate steps as the import branch, using the export certificate path.
                if (configuration.IsExchangeOnline(import))
                {
                    ThrowIf.Argument.IsEmpty(configuration.MicrosoftGraphPfxCertificatePathExport, "Missing Microsoft Graph PFX certificate path.");
                    var certificate = CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePathExport);
                    ThrowIf.Argument.IsNull(certificate, "Microsoft Graph PFX certificate should not be null.");
                    var certificateString = Convert.ToBase64String(certificate);
                    values.Add(new NameValueStringPair() { Name = CertificateString, Value = StringUtil.EscapePs(certificateString) });
                }

                values.Add(new NameValueStringPair() { Name = AdminEmail, Value = configuration.ExchangeWsAdminNameExport });
                // Mirrors the import list with the export fields, including both AdminDomain
                // entries.
                values.AddRange(new List<NameValueStringPair>
                {
                    new NameValueStringPair() { Name = AdminHostName, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminNameExport) },
                    new NameValueStringPair() { Name = AdminPassword, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminPasswordExport) },
                    new NameValueStringPair() { Name = AppId, Value = StringUtil.EscapePs(configuration.MicrosoftGraphClientIdExport) },
                    new NameValueStringPair() { Name = Organization, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainNameExport) },
                    new NameValueStringPair() { Name = CertificatePassword, Value = StringUtil.EscapePs(configuration.MicrosoftGraphPfxCertificatePasswordExport ?? string.Empty) },
                    new NameValueStringPair() { Name = AdminDomain, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainNameExport) },
                    new NameValueStringPair() { Name = AdminDomain, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainNameExport.IndexOf('.') > -1 ? configuration.ExchangeWsDomainNameExport.Substring(0, configuration.ExchangeWsDomainNameExport.IndexOf('.')) : configuration.ExchangeWsDomainNameExport) },
                    new NameValueStringPair() { Name = AdminSharepointUrl, Value = StringUtil.EscapePs(configuration.SharePointAdminUrlExport) }
                });
            }

            // user values
            if (user != null)
            {
                // When a user is given, the admin email token is overwritten with the user's
                // import name on import and export name on export.
                var adminEmail = values.FirstOrDefault(c => c.Name.Equals(AdminEmail));
                if (adminEmail != null)
                {
                    adminEmail.Value = import ? user.ImportName : user.ExportName;
                }

                // User values are added unescaped, and UserType is the ObjectType enum's name via
                // ToString. Without a user, these tokens get no pair.
                values.AddRange(new List<NameValueStringPair>
                {
                    new NameValueStringPair() { Name = UserExportName, Value = user.ExportName },
                    new NameValueStringPair() { Name = UserImportName, Value = user.ImportName },
                    new NameValueStringPair() { Name = UserPassword, Value = user.Password },
                    new NameValueStringPair() { Name = UserGivenName, Value = user.GivenName },
                    new NameValueStringPair() { Name = UserFamilyName, Value = user.FamilyName },
                    new NameValueStringPair() { Name = UserType, Value = user.ObjectType.ToString() }
                });
            }

            return values;
        }

        /// <summary>
        /// Init function for just the keywords list.  This can be updated at runtime if need be.
        /// </summary>
        public static void InitKeywords()
        {
            // Builds \bA\b|\bB\b|... from the list, so with New-Alias and New-Object the pattern
            // starts \bNew-Alias\b|\bNew-Object\b. Hyphens are literal outside a character class,
            // so the names need no escaping.
            StringBuilder builder = new StringBuilder();
            foreach (string item in psCommands)
            {
                builder.Append(@"\b");
                builder.Append(item);
                builder.Append(@"\b|");
            }

            // TrimEnd drops the trailing | left by the loop, which would otherwise add an empty
            // alternative that matches everywhere; IgnoreCase lets "new-object" match too.
            Keywords = new Regex(builder.ToString().TrimEnd('|'), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }
    }
}
