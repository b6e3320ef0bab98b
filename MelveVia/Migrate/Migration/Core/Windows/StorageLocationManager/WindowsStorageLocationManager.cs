namespace MelveVia.Migrate.Migration.Core.Windows.StorageLocationManager;

/// <summary>
/// The storage locations of the migration service on its machine: the engine's folders under the
/// common application data folder (ProgramData on Windows).
/// </summary>
public class WindowsStorageLocationManager : MelveVia.Migrate.Migration.Core.StorageLocationManager.StorageLocationManager
{
}
