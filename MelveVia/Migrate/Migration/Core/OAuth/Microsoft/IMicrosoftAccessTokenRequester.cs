/*
 * Enums for the kinds of Microsoft token and Azure application permission, and an async requester
 * that obtains a token for MaaS settings and a token type, with an optional audience.
 * MicrosoftAccessTokenType members are implicitly 0 to 2, so ForServiceUser is set to 3 to follow
 * them.
 */
using Newtonsoft.Json;
using MelveVia.Migrate.Migration.Core.ConfigSection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public enum MicrosoftAccessTokenType
    {
        ExchangeWebServices,
        Sharepoint,
        Graph,

        // Values that callers name and that had no member of their own.
        ForServiceUser = 3,
    }

    public enum AzureApplicationPermissionType
    {
        None,
        Application,
        Delegated
    }

    public interface IMicrosoftAccessTokenRequester
    {
        Task<MicrosoftAccessTokenData> GetAccessToken(MaasSettings maasSettings, MicrosoftAccessTokenType tokenType, string? audience = null);
    }

}
