/*
 * Turns the configured date range into an IMAP SEARCH criteria string, or ALL when the date range
 * is ignored.
 */
using MelveVia.Migrate.Common;
using System.Globalization;

namespace MelveVia.Migrate.Migration.Core
{
    public static class ImapConfigurationExtensions
    {
        public static string ToImapFilterString(this Configuration configuration)
        {
            var imapCriteriaString = "ALL";
            if (!configuration.ImapIgnoreSearchDateRange)
            {
                // Each bound is widened by a day and formatted with en-US month names. SINCE is
                // inclusive and BEFORE exclusive, so the server returns a superset that
                // IsMessageValid trims.
                var imapFrom = configuration.EmailFromDate.AddDays(-1).ToString("d-MMM-yyyy", new CultureInfo("en-US"));
                var imapTo = configuration.EmailToDate.AddDays(1).ToString("d-MMM-yyyy", new CultureInfo("en-US"));
                imapCriteriaString = $"SINCE {imapFrom} BEFORE {imapTo}";
            }
            return imapCriteriaString;
        }
    }
}
