using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan;

/// <summary>
/// One scanned item (file or folder) of an environment scan, with the columns every platform's
/// report shares; the platform units add their own. A unit built from a validation result carries
/// that result's limitations.
/// </summary>
public class BaseEnvironmentScanUnit : InternalBase
{
    public BaseEnvironmentScanUnit()
    {
    }

    public BaseEnvironmentScanUnit(ScanItemValidationResult validationResult)
    {
        if (validationResult != null)
        {
            Limitations = validationResult.BuildLimitations();
            LimitationsReason = validationResult.BuildLimitationsReason();
        }
    }

    /// <summary>
    /// The row's own key: each saved unit gets a new one, so the scanned item's Id is not a key
    /// and one item may be reported more than once.
    /// </summary>
    [PrimaryKey(true)]
    public string InternalId { get; set; }

    [PrimaryKey(false)]
    public override string Id
    {
        get => base.Id;
        set => base.Id = value;
    }

    public string Owner { get; set; } = string.Empty;
    public long Size { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsFolder { get; set; }
    public string MimeType { get; set; } = string.Empty;
    public bool SharedExternally { get; set; }
    public string Path { get; set; } = string.Empty;
    public int PathDepth { get; set; }
    public string ParentId { get; set; } = string.Empty;
    public string Limitations { get; set; } = string.Empty;
    public string LimitationsReason { get; set; } = string.Empty;

    /// <summary>
    /// Whether the validation found a limitation (Limitations names one other than None).
    /// </summary>
    [NotPersistable]
    public bool IsLimited => !string.IsNullOrEmpty(Limitations) && Limitations != LimitationState.None.ToString();
    public DateTime DateCreated { get; set; }
    public DateTime DateModified { get; set; }
    public string SourcePlatform { get; set; } = string.Empty;
}
