using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface
{
    /// <summary>
    /// Reads the logical drives of the workstation.
    /// </summary>
    public interface IDiskReader : ISystemInfoReader<List<LogicalDriveInfoModel>>
    {
    }
}
