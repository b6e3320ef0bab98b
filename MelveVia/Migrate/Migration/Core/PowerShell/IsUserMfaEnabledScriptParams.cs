/*
 * Carries admin email, admin password and tenant ID as settable strings. Each is stored exactly as
 * given, with no trimming or checks, and is null until assigned.
 */
namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public class IsUserMfaEnabledScriptParams
    {
     
        private string _adminEmail;
        private string _adminPassword;
        private string _tenantId;

        public IsUserMfaEnabledScriptParams()
        {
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

        public string TenantId
        {
            get => _tenantId;
            set => _tenantId = value;
        }
    }
}
