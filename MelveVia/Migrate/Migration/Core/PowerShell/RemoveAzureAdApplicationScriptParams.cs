/*
 * Holds four settable strings: AppId, AppIdDelete, TenantId and ClientSecret. AppId and
 * AppIdDelete are stored separately and may differ; this class neither compares nor validates
 * them.
 */
namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public class RemoveAzureAdApplicationScriptParams
    {
        private string _appId;
        private string _appIdDelete;
        private string _tenantId;
        private string _clientSecret;
        
        public RemoveAzureAdApplicationScriptParams()
        {
        }

        public string AppId
        {
            get => _appId;
            set => _appId = value;
        }
        
        public string AppIdDelete
        {
            get => _appIdDelete;
            set => _appIdDelete = value;
        }
      
        public string TenantId
        {
            get => _tenantId;
            set => _tenantId = value;
        }
        
        public string ClientSecret
        {
            get => _clientSecret;
            set => _clientSecret = value;
        }
    }
}
