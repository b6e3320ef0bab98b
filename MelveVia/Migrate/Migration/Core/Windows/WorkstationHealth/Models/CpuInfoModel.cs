/*
 * Model for the WMI class named in its attribute, with the label "CPU". It keeps the processor
 * name, current and maximum clock speed, and core and logical-processor counts as marked string
 * properties.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

[WmiClass("win32_processor")]
public class CpuInfoModel : WmiInfoModel
{
    public override string Title => "CPU";

    [SystemInfoProperty]
    public string Name
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string CurrentClockSpeed
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string MaxClockSpeed
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string NumberOfCores
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string NumberOfLogicalProcessors
    {
        get;
        set;
    }
}
