using MelveVia.Migrate.Migration.Core;
using Google.Apis.Vault.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Vault;

using Export = global::Google.Apis.Vault.v1.Data.Export;

public interface IGoogleVaultRequestManager
{
    InternalMatter CreateMatter(string identifier, VaultExportSearchQuery exportQuery);
    
    /// <summary>
    /// This removes every matter and export belonging to the current user, not just one.
    /// </summary>
    void DeleteExistingMattersAndExportsForUser();
    
    Export GetExport(string matterId, string exportId);

    /// <summary>
    /// Tests whether the vault service is active on the current account
    /// </summary>
    void TestConnection();
}
