/*
 * One installed-program entry. InstalledAppsReader fills its marked properties from the same-named
 * registry values, so a property name must match a registry value name to be filled.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

public class InstalledAppInfoModel
{
    [SystemInfoProperty]
    public string DisplayName
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string DisplayVersion
    {
        get;
        set;
    }

    [SystemInfoProperty]
    public string InstallDate
    {
        get;
        set;
    }

    /// <summary>
    /// InstalledAppsReader seeds this with the uninstall subkey name before reading any values.
    /// </summary>
    [SystemInfoProperty] 
    public string Guid
    {
        get;
        set;
    }

    [SystemInfoProperty] 
    public string Language
    {
        get;
        set;
    }

    /// <summary>
    /// Left unmarked. Read sets it to "LocalMachine64", "LocalMachine32" or "CurrentUser" to show
    /// which key the entry came from.
    /// </summary>
    public string Scope
    {
        get;
        set;
    }
}
