/*
 * Pairs a user principal name with a UserConfiguration. Both start null, and nothing here keeps
 * the two in agreement.
 */
namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public class ExchangeMailbox
    {
        private string _userPrincipalName;
        private UserConfiguration _configuration;

        public ExchangeMailbox()
        {
        }

        public string UserPrincipalName
        {
            get => _userPrincipalName;
            set => _userPrincipalName = value;
        }

        public UserConfiguration Configuration
        {
            get => _configuration;
            set => _configuration = value;
        }
    }
}
