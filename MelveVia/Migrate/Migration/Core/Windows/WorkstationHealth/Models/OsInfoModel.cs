/*
 * Model for the WMI class named in its attribute, with the label "Operating System". Caption,
 * architecture, language and version are held as marked strings.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

[WmiClass("Win32_OperatingSystem")]
public class OsInfoModel : WmiInfoModel
{
    public override string Title => "Operating System";

    [SystemInfoProperty]
    public string Caption
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string OSArchitecture
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string OSLanguage
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string Version
    {
        get;
        set;
    }
}
