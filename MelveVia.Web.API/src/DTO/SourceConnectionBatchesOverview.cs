using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the SourceConnectionBatchesOverview object.
/// </summary>
public class SourceConnectionBatchesOverview
{
    /// <summary>
    ///     Gets or sets the Batches.
    /// </summary>
    public List<BatchItemBatchesOverview> Batches { get; set; } = new List<BatchItemBatchesOverview>();

    /// <summary>
    ///     Gets or sets the Domain.
    /// </summary>
    public string Domain { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the DomainScanRunning.
    /// </summary>
    public bool DomainScanRunning { get; set; }

    /// <summary>
    ///     Gets or sets the Id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    ///     Gets or sets the IsBatchScanSupported.
    /// </summary>
    public bool IsBatchScanSupported { get; set; }

    /// <summary>
    ///     Gets or sets the Name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the PlatformId.
    /// </summary>
    public MigrationPlatformExport PlatformId { get; set; }

    /// <summary>
    ///     Gets or sets the PlatformName.
    /// </summary>
    public string PlatformName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the AllowedActions.
    /// </summary>
    public AllowedActionsDto AllowedActions { get; set; }
}
