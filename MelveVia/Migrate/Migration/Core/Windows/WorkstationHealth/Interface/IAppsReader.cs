/*
 * Reads installed application info, either unfiltered through the base reader contract or narrowed
 * by a list of tags.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface
{
    public interface IAppsReader : ISystemInfoReader<List<InstalledAppInfoModel>>
    {
        List<InstalledAppInfoModel> Read(List<string> appTags);
    }
}
