using MelveVia.Migrate.Migration.Core;
using Google.Apis.Vault.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// The request half of the Vault request manager: each call to Vault takes its semaphore slots
/// first, and their release timers start once the call has returned.
/// </summary>
public partial class GoogleVaultRequestManager
{
    /// <summary>
    /// Creates a matter for the identifier and the export of the query in it, and records both.
    /// </summary>
    private InternalMatter CreateMatterInternal(string identifier, VaultExportSearchQuery exportQuery)
    {
        var requestData = new VaultRequestData { UserIdentifier = identifier, ExportQuery = exportQuery };
        Matter matter = ExecuteRequest(VaultRequestType.CreateMatter, () => CreateMatter(requestData));
        requestData.MatterId = matter.MatterId;
        Log.Debug("Created Matter {MatterId} for {Identifier}", matter.MatterId, identifier);

        exportQuery.Id = ExecuteRequest(VaultRequestType.Export, () => CreateExport(requestData));
        requestData.ExportId = exportQuery.Id;
        Log.Debug("Created Export {ExportId} in Matter {MatterId}", exportQuery.Id, matter.MatterId);

        var internalMatter = new InternalMatter(_configuration, _importUserId)
        {
            Id = matter.MatterId,
            MatterId = matter.MatterId,
            Name = matter.Name,
            Description = matter.Description,
            DateCreated = DateTime.UtcNow,
            Exports = new List<VaultExportSearchQuery> { exportQuery }
        };
        _dbAccess.SaveMatter(internalMatter);
        return internalMatter;
    }

    /// <summary>
    /// Closes and deletes a recorded matter (Vault deletes only closed matters, with their exports)
    /// and gives it back in its last state; null when Vault no longer knows it.
    /// </summary>
    private Matter GetMatter(string matterId)
    {
        var requestData = new VaultRequestData { MatterId = matterId };
        try
        {
            ExecuteRequest(VaultRequestType.CloseMatter, () => CloseMatter(requestData));
            return ExecuteRequest(VaultRequestType.DeleteMatter, () => DeleteMatter(requestData));
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Matter {MatterId} could not be removed", matterId);
            return null;
        }
    }

    private T ExecuteRequest<T>(VaultRequestType requestType, Func<T> request)
    {
        List<string> timers = _vaultSemaphoreManager?.GetSemaphoreLocks(requestType) ?? new List<string>();
        try
        {
            return request();
        }
        finally
        {
            foreach (string timerId in timers)
            {
                _vaultSemaphoreManager.StartTimer(timerId);
            }
        }
    }
}
