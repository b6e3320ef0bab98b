using System;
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
    public DateTime DateCreated { get; set; }
    public DateTime DateModified { get; set; }
    public string SourcePlatform { get; set; } = string.Empty;
}
