using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.HiddenConfigSettings;

namespace ObbeNo.Domain.Resources.ResourcesFolter;

/// <summary>
/// The resources the product keeps in its common folder.
/// </summary>
public interface IResourcesManager
{
    /// <summary>
    /// The settings of the named settings models that are hidden for the source and destination.
    /// </summary>
    IEnumerable<HiddenConfigSetting> GetHiddenConfigSettings(FolderContext folderContext, MigrationPlatformExport source, MigrationPlatformImport destination, IList<string> modelNames);
}
