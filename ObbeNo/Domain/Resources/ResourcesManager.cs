using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.HiddenConfigSettings;
using ObbeNo.Domain.Resources.ResourcesFolter;

namespace ObbeNo.Domain.Resources;

/// <summary>
/// Reads the product's resources database in the resources folder of the given folder context
/// (the engine's local database of DbContextLocation.Resources, where HiddenConfigSetting rows
/// live). Without the database no setting is hidden.
/// </summary>
public class ResourcesManager : IResourcesManager
{
    private const string ResourcesDatabase = "resources";

    public IEnumerable<HiddenConfigSetting> GetHiddenConfigSettings(FolderContext folderContext, MigrationPlatformExport source, MigrationPlatformImport destination, IList<string> modelNames)
    {
        ArgumentNullException.ThrowIfNull(folderContext);
        ArgumentNullException.ThrowIfNull(modelNames);

        if (!File.Exists(Path.Combine(folderContext.GetResourcesFolder(), ResourcesDatabase + ".db3")))
        {
            return [];
        }

        var context = new DbContext(new DbContextInitializeParams(ResourcesDatabase, folderContext, DatabaseProvider.Local), typeof(HiddenConfigSetting), null, false);
        return context.CreateDbAccess()
            .GetObjects<HiddenConfigSetting>(new Dictionary<string, object>
            {
                [nameof(HiddenConfigSetting.Source)] = source,
                [nameof(HiddenConfigSetting.Destination)] = destination
            })
            .Where(s => modelNames.Contains(s.ModelName))
            .ToList();
    }
}
