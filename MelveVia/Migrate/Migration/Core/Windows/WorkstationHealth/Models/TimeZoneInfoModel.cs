/*
 * Model for the WMI class named in its attribute, with the label "Time Zone". It keeps only the
 * zone caption.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

[WmiClass("Win32_TimeZone")]
public class TimeZoneInfoModel : WmiInfoModel
{
    public override string Title => "Time Zone";

    [SystemInfoProperty]
    public string Caption
    {
        get;
        set;
    }
}
