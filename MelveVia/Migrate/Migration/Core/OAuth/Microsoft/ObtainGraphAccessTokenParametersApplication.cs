/*
 * Graph application-permission request parameters. BuildKey hashes scope, environment, client id,
 * certificate password and tenant, together with fixed Graph and Application markers, into a cache
 * key; CertificatePath and IsTestConnection do not affect it.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public class ObtainGraphAccessTokenParametersApplication : ObtainGraphAccessTokenParametersBase
    {
        public bool IsTestConnection { get; set; }

        public string? CertificatePath { get; set; }

        public string? CertificatePassword { get; set; }

        public string BuildKey() =>
            StringUtil.SHA1(
                $"{Scope}{Environment}{ClientId}{CertificatePassword}{Tenant}" +
                $"{MicrosoftAccessTokenType.Graph}{AzureApplicationPermissionType.Application}");
    }
}
