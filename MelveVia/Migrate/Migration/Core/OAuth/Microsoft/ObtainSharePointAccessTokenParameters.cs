/*
 * SharePoint token request parameters. BuildKey cuts an absolute SiteUrl down to scheme and host
 * before hashing it with the credentials, so all sites on one host share one cached token.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public class ObtainSharePointAccessTokenParameters
    {
        public AzureEnvironment Environment { get; set; }
        public string SiteUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string? Tenant { get; set; }
        public string? CertificatePath { get; set; }
        public string? CertificatePassword { get; set; }
        public string BuildKey()
        {
            if (!string.IsNullOrEmpty(SiteUrl) && Uri.IsWellFormedUriString(SiteUrl, UriKind.Absolute))
            {
                var uri = new Uri(SiteUrl);
                SiteUrl = uri.Scheme + "://" + uri.Host + "/";
            }
                
            // A null Tenant, CertificatePath or other optional value interpolates as an empty
            // string; CertificatePath and CertificatePassword are not part of this key.
            return StringUtil.SHA1(
                $"{SiteUrl}{Environment}{ClientId}{ClientSecret}{Tenant}" +
                $"{MicrosoftAccessTokenType.Sharepoint}");
        }
    }
}
