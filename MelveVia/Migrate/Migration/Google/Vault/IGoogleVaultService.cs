/*
 * Declares the Vault calls used for migration: a connection test, matter lifecycle, mail holds and
 * exports. Each hold and export call takes a matter id, so each works within a matter such as one
 * returned by CreateMatter.
 */
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Vault.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Vault;

using Export = global::Google.Apis.Vault.v1.Data.Export;

public interface IGoogleVaultService
{
    void TestConnection();
    Matter CreateMatter(string name, string description);
    Matter CloseMatter(string matterId);
    Matter DeleteMatter(string matterId);
    /// <summary>
    /// Only items between startDate and endDate that match term are held for the account.
    /// </summary>
    Hold CreateMailHold(string matterId, string account, string name, string corpus,
        string term, DateTime startDate, DateTime endDate);
    void DeleteHold(string matterId, string holdId);
    /// <summary>
    /// Unlike CreateMatter and CreateMailHold, this returns a string rather than the created
    /// object.
    /// </summary>
    string CreateExport(string matterId, VaultExportSearchQuery vaultExportSearchQuery);
    void DeleteExport(string matterId, string exportId);
    Export GetExport(string matterId, string exportId);
}
