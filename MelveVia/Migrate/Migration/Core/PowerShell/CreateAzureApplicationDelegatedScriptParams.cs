/*
 * Holds four string inputs, redirect URIs, app name, admin email and admin password, as plain
 * get/set properties with no validation or defaults, so each stays null until set.
 */
namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public class CreateAzureApplicationDelegatedScriptParams
    {
        private string _redirectUris;
        private string _appName;
        private string _adminEmail;
        private string _adminPassword;

        public CreateAzureApplicationDelegatedScriptParams()
        {
        }

        /// <summary>
        /// Kept as one string; this type does no splitting into separate URIs.
        /// </summary>
        public string RedirectUris
        {
            get => _redirectUris;
            set => _redirectUris = value;
        }

        public string AppName
        {
            get => _appName;
            set => _appName = value;
        }

        public string AdminEmail
        {
            get => _adminEmail;
            set => _adminEmail = value;
        }

        public string AdminPassword
        {
            get => _adminPassword;
            set => _adminPassword = value;
        }
    }
}
