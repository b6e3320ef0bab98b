using MelveVia.Migrate.Common;
using System;
using System.Text;

namespace MelveVia.Migrate.Migration.Microsoft.Office365LinkParser
{
    public static class SharingLinkEncoder
    {
        /// <summary>
        /// Encodes a sharing URL into the format expected by the /shares/{token}/driveItem endpoints.
        /// https://learn.microsoft.com/en-us/graph/api/shares-get
        /// </summary>
        public static string Encode(string sharingUrl)
        {
            ThrowIf.Argument.IsEmpty(sharingUrl, nameof(sharingUrl));

            // The URL is encoded as UTF-8 before base64, so non-ASCII URLs produce a different
            // token than a Latin-1 encoding would.
            var bytes = Encoding.UTF8.GetBytes(sharingUrl);
            var b64 = Convert.ToBase64String(bytes);
            // RFC 4648 base64url: + -> -, / -> _, strip trailing =
            return "u!" + b64.TrimEnd('=').Replace('/', '_').Replace('+', '-');
        }
    }
}
