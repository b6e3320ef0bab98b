/*
 * Abstract base for the six WMI-backed models, each of which supplies a fixed Title.
 */
namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

public abstract class WmiInfoModel
{
    public abstract string Title
    {
        get;
    }
}
