/*
 * Carries one scan error's text in Message on top of EnvironmentScanInternalBase.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;

public class ScanErrorEntity : EnvironmentScanInternalBase
{
    public ScanErrorEntity() { }

    public string Message { get; set; }
}
