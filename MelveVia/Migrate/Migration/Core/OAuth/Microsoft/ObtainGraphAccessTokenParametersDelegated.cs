/*
 * Graph delegated request parameters. BuildKey hashes the base fields and client secret but not
 * RefreshToken, so a new refresh token keeps the same cache key.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public class ObtainGraphAccessTokenParametersDelegated : ObtainGraphAccessTokenParametersBase
    {
        public string ClientSecret { get; set; }

        public string RefreshToken { get; set; }

        public string BuildKey() => StringUtil.SHA1(
            $"{Scope}{Environment}{ClientId}{ClientSecret}{Tenant}" +
            $"{MicrosoftAccessTokenType.Graph}{AzureApplicationPermissionType.Delegated}");
    }
}
