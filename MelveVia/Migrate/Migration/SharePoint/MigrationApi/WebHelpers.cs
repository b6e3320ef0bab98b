using System;
using System.Globalization;
using System.Web;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public static class WebHelpers
    {
        /// <summary>
        /// The expiry ("se") of a shared access signature URL, in UTC; null when it has none.
        /// </summary>
        public static DateTime? GetUrlExpiryDate(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            var expiry = HttpUtility.ParseQueryString(new Uri(url).Query)["se"];
            return DateTime.TryParse(expiry, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                ? date
                : null;
        }
    }
}
