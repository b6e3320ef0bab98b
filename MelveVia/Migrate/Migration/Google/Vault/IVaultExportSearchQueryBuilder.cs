/*
 * Declares a builder that turns configuration, a date range, corpus, search term and email into a
 * VaultExportSearchQuery.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Vault;

public interface IVaultExportSearchQueryBuilder
{
    VaultExportSearchQuery BuildExportSearchQuery(Configuration configuration,
        DateTime fromDate, DateTime toDate, string corpus, string searchTerm, string email);
}
