/*
 * Describes one logical drive. Sizes are doubles whose unit is not fixed here, and there are no
 * WMI or marker attributes.
 */
namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

public class LogicalDriveInfoModel
{
    public string Label
    {
        get;
        set;
    }

    public double TotalFreeSpace
    {
        get;
        set;
    }

    public double TotalSize
    {
        get;
        set;
    }

    public bool IsSystem
    {
        get;
        set;
    }
}
