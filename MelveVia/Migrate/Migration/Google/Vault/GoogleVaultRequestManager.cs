/*
 * Works with Google Vault for one import user and export email, using a Vault service and two
 * stores of matters, central and local. Public methods check their arguments and pass the call to
 * the Vault service. Cleanup reads each stored matter for the import user, looks up its current
 * Vault state with GetMatter, and deletes the stored row only when that state is "DELETED". The
 * private helpers turn a VaultRequestData into one service call each, and pass null wherever the
 * data or a nested part is null.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Vault.v1.Data;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Vault;

public partial class GoogleVaultRequestManager:IGoogleVaultRequestManager
{
    private readonly Core.Configuration _configuration;
    private readonly string _importUserId;
    private readonly string _exportUserEmail;
    private readonly IGoogleVaultService _vaultService;
    private readonly IGoogleVaultDbAccess _dbAccess;
    private readonly IVaultSemaphoreManager  _vaultSemaphoreManager;
    private static readonly NLog.Logger Log = LogManager.GetLogger("GoogleVaultRequestManager");

    /// <summary>
    /// importUserId and exportUserEmail must be non-empty, and configuration, vaultService and
    /// dbAccess must be non-null, or construction throws.
    /// </summary>
    public GoogleVaultRequestManager(Core.Configuration configuration, string importUserId, string exportUserEmail,IGoogleVaultService vaultService,
        IGoogleVaultDbAccess dbAccess, IVaultSemaphoreManager vaultSemaphoreManager)
    { 
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(importUserId, nameof(importUserId));
        ThrowIf.Argument.IsEmpty(exportUserEmail, nameof(exportUserEmail));
        ThrowIf.Argument.IsNull(vaultService, nameof(vaultService));
        ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));
        _configuration = configuration;
        _importUserId = importUserId;
        _exportUserEmail = exportUserEmail;
        _vaultService = vaultService;     
        _dbAccess = dbAccess;
        _vaultSemaphoreManager = vaultSemaphoreManager;
    }
    
    /// <summary>
    /// The central store is cleaned before the local one. Each pass catches and logs its own
    /// exceptions, so a failure in the central pass still lets the local pass run.
    /// </summary>
    public void DeleteExistingMattersAndExportsForUser()
    {
        DeleteMattersInDb(id => _dbAccess.GetMatters(id), (id, u) => _dbAccess.DeleteMatter(id, u), "Central");
        DeleteMattersInDb(id => _dbAccess.GetMattersInLocalDb(id), (id, u) => _dbAccess.DeleteMatterInLocalDb(id, u), "Local");
    }

    public InternalMatter CreateMatter(string identifier, VaultExportSearchQuery exportQuery)
    {
        ThrowIf.Argument.IsEmpty(identifier, nameof(identifier));
        ThrowIf.Argument.IsNull(exportQuery, nameof(exportQuery));
        return CreateMatterInternal(identifier, exportQuery);
    }

    public global::Google.Apis.Vault.v1.Data.Export GetExport(string matterId, string exportId)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
        ThrowIf.Argument.IsEmpty(exportId, nameof(exportId));
        return _vaultService.GetExport(matterId, exportId);
    }

    public void TestConnection()
    {
        _vaultService.TestConnection();
    }

    #region Private Methods

    /// <summary>
    /// The two delegates pick which store is read and written; dbLocation only labels the log line.
    /// Any exception ends this pass and is logged as a warning without being rethrown, so matters
    /// after the failing one stay in the store.
    /// </summary>
    private void DeleteMattersInDb(
        System.Func<string, IEnumerable<InternalMatter>> getMattersFromDb, 
        Action<string, string> deleteFromDb,
        string dbLocation)
    {
        try
        {
            // ToList loads the matters once, so their count can be logged and the list is not read
            // again while deleteFromDb changes the store.
            var matterIdsFromDb = getMattersFromDb(_importUserId).ToList();
            Log.Trace("Found {MattersCount} Matters for User {ImportUserId} - {DbLocation}", matterIdsFromDb.Count, _importUserId, dbLocation);

            foreach (var matter in matterIdsFromDb)
            {
                var mvMatter = GetMatter(matter.MatterId);

                // A matter that GetMatter cannot find (null) is kept, as is one in any other
                // state. Only the exact, case-sensitive string "DELETED" leads to removal.
                if (mvMatter != null && mvMatter.State == "DELETED")
                {
                    Log.Trace("Deleting Matter {DeletedMatterName} from DB", mvMatter.Name);
                    // The stored row is deleted by its own Id, while the Vault lookup above and
                    // the environment cleanup below use MatterId.
                    deleteFromDb(matter.Id, _importUserId);
                    if (_configuration.IsDeprovisioningArchiveBackup)
                    {
                        RemoveConfigurationDefaultVaultMatterIdsIfExisting(matter.MatterId);
                    }
                    Log.Trace("Deleted Matter {DeletedMatterName} from DB", mvMatter.Name);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Failed to Delete Existing Matters and Exports for User: {ExportUserEmail}", _exportUserEmail);
        }
    }
    
    /// <summary>
    /// Rebuilds the comma-separated VAULT_MATTER_IDS list without guid. For example, "a, b ,c" with
    /// guid "b" becomes "a,c". Entries are trimmed before an ordinal comparison, and if none remain
    /// the variable is removed by setting it to null. The change applies only to the current
    /// process environment.
    /// </summary>
    private void RemoveConfigurationDefaultVaultMatterIdsIfExisting(string guid)
    {
        var targetGuid = guid;
        var existingMatterIds = Environment.GetEnvironmentVariable("VAULT_MATTER_IDS");
        if(string.IsNullOrEmpty(existingMatterIds))
        {
            return;
        }
                
        var currentMatterIds = existingMatterIds.Split(',')
            .Select(id => id.Trim())
            .Where(id => id != targetGuid)
            .ToList();

        Environment.SetEnvironmentVariable("VAULT_MATTER_IDS", currentMatterIds.Count > 0 ? string.Join(",", currentMatterIds) : null);
    }

    /// <summary>
    /// ExportQuery is passed as JSON text. If creationData is null, the identifier is null and the
    /// query is the text "null".
    /// </summary>
    private Matter CreateMatter(VaultRequestData? creationData)
    {
        return _vaultService.CreateMatter(creationData?.UserIdentifier, JsonConvert.SerializeObject(creationData?.ExportQuery));

    }

    private Matter CloseMatter(VaultRequestData? closeData)
    {
        return _vaultService.CloseMatter(closeData?.MatterId);
    }

    private Matter DeleteMatter(VaultRequestData? deleteData)
    {
        return _vaultService.DeleteMatter(deleteData?.MatterId);
    }

    private string CreateExport(VaultRequestData? exportData)
    {
        return _vaultService.CreateExport(exportData?.MatterId, exportData?.ExportQuery);
    }

    /// <summary>
    /// Returns true once the service call returns. A failing call throws its exception rather than
    /// returning false.
    /// </summary>
    private bool DeleteExport(VaultRequestData? exportData)
    {
        _vaultService.DeleteExport(exportData?.MatterId, exportData?.ExportId);
        return true;
    }

    /// <summary>
    /// Dates fall back to the current UTC time only when holdData or its HoldData is null. A
    /// HoldData that is present always sends its own StartDate and EndDate, which are
    /// DateTime.MinValue if never set.
    /// </summary>
    private Hold CreateHold(VaultRequestData? holdData)
    {
        return _vaultService.CreateMailHold(
            holdData?.MatterId, 
            holdData?.HoldData?.HoldId,
            holdData?.HoldData?.HoldName,
            holdData?.HoldData?.Corpus, 
            holdData?.HoldData?.Term,
            holdData?.HoldData?.StartDate??DateTime.UtcNow,
            holdData?.HoldData?.EndDate??DateTime.UtcNow);
    }

    /// <summary>
    /// Like DeleteExport, this returns true on completion and lets service exceptions pass through.
    /// </summary>
    private bool RemoveHold(VaultRequestData? holdData)
    {
        _vaultService.DeleteHold(holdData?.MatterId, holdData?.HoldData?.HoldId);
        return true;
    }
    #endregion
}
