/*
 * Contract for a reader that produces one T without arguments.
 */
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface
{
    public interface ISystemInfoReader<T>
    {
        T Read();
    }
}
