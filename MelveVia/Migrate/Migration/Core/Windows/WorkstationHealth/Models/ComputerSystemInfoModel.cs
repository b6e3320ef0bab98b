/*
 * Model for the WMI class named in its attribute, with the label "Computer System". Memory size,
 * processor counts and the daylight flag are all held as marked strings.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

[WmiClass("Win32_ComputerSystem")]
public class ComputerSystemInfoModel : WmiInfoModel
{
    public override string Title => "Computer System";

    [SystemInfoProperty]
    public string TotalPhysicalMemory
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string DaylightInEffect
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string NumberOfProcessors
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
