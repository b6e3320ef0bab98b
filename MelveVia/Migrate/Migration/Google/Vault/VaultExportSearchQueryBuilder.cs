/*
 * Turns the migration configuration, a date range, a corpus, an optional search term and an
 * account address into a VaultExportSearchQuery for one account, or returns null when the range is
 * unusable. The time zone and data scope come from the configuration, with the scope written as
 * the description text of its enum value. The search method is always ACCOUNT.
 */
using MelveVia.Migrate.Common;
using System;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultExportSearchQueryBuilder : IVaultExportSearchQueryBuilder
{
    private static readonly NLog.Logger classLogger = NLog.LogManager.GetLogger("VaultExportSearchQueryBuilder");

    public VaultExportSearchQuery? BuildExportSearchQuery(Configuration? configuration, DateTime fromDate, DateTime toDate,
                                                                 string? corpus, string? searchTerm, string? email)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsEmpty(corpus);
        ThrowIf.Argument.IsEmpty(email);

        return this.CreateQuery(fromDate, toDate, configuration!.GoogleVaultExportTimeZone, configuration.GoogleVaultExportDataScope, corpus!, searchTerm, "ACCOUNT", email!);
    }

    private VaultExportSearchQuery? CreateQuery(DateTime fromDate, DateTime toDate, string timeZone, GoogleVaultExportDataScopeTypes searchDataScope, string corpus, string? searchTerm, string searchMethod, string accountName)
    {
        VaultExportSearchQuery? result = null;

        string dataScope = EnumNameConverter.GetDescription(typeof(GoogleVaultExportDataScopeTypes), searchDataScope);

        // This check uses the unconverted values against the local clock. A fromDate later today
        // than now returns null, even though it would be cut back to midnight below.
        if (fromDate > toDate || fromDate > DateTime.Now)
        {
            return result;
        }

        DateTime defaultedFromDate = GetDefaultedDate(fromDate);
        DateTime defaultedToDate = GetDefaultedDate(toDate);

        result = new VaultExportSearchQuery()
        {
            StartDate = defaultedFromDate,
            EndDate = defaultedToDate,
            TimeZone = timeZone,
            SearchTerm = searchTerm,
            Corpus = corpus,
            SearchMethod = searchMethod,
            DataScope = dataScope,
            Account = accountName,
            DateCreated = DateTime.Now
        };

        return result;
    }

    private DateTime GetDefaultedDate(DateTime date)
    {
        // Keeps the calendar day, drops the time and stamps the result as UTC without converting.
        // For example, 17:45 local time on a given day becomes 00:00 UTC on that same day.
        return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc);
    }
}
