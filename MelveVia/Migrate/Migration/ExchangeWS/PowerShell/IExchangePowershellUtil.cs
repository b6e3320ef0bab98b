/*
 * Declares operations that create and remove Azure AD applications for a migration Configuration,
 * in app-only or delegated form, and that build the parameter objects for the matching creation
 * scripts. Every creation takes an isExport flag, and the optional certificateFolder and appName
 * default to null so that callers may omit them.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.PowerShell;

namespace MelveVia.Migrate.Migration.ExchangeWS.PowerShell
{
    public interface IExchangePowershellUtil
    {
        AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null);
        /// <summary>
        /// Removal takes two application ids, appId and appIdDelete, plus a tenant id and a client
        /// secret, and returns the same AzureAppResult type as creation.
        /// </summary>
        AzureAppResult RemoveAzureAdApplication(Configuration configuration, string appId, string appIdDelete, string tenantId, string clientSecret);
        CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Configuration configuration, string certificateFolder = null, string appName = null);
        CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Configuration configuration, string redirectUris, string appName = null);
        AzureAppResultDelegated CreateAzureAdApplicationDelegated(string graphToken, bool isExport, Configuration configuration, string redirectUris, string appName = null);
    }
}
