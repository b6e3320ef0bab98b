/*
 * A plain name and value pair, with both held as strings.
 */
namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth;

public class WmiDeviceInfoResult
{
    public string Name
    {
        get;
        set;
    }

    public string Value
    {
        get;
        set;
    }
}
