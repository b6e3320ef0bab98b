/*
 * Model for the WMI class named in its attribute, with the label "Physical Memory". Capacity is
 * the only property in these models that also carries SumOfSystemInfoProperties.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

[WmiClass("Win32_PhysicalMemory")]
public class PhysicalMemoryInfoModel : WmiInfoModel
{
    public override string Title => "Physical Memory";

    [SystemInfoProperty]
    [SumOfSystemInfoProperties]
    public string Capacity
    {
        get;
        set;
    }
}
