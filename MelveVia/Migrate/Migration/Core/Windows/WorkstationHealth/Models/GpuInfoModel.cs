/*
 * Model for the WMI class named in its attribute, with the label "Graphics Driver". Caption,
 * adapter compatibility, driver version and adapter RAM are all held as marked strings.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

[WmiClass("Win32_VideoController")]
public class GpuInfoModel : WmiInfoModel
{
    public override string Title => "Graphics Driver";

    [SystemInfoProperty]
    public string Caption
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string AdapterCompatibility
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string DriverVersion
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string AdapterRAM
    {
        get;
        set;
    }
}
