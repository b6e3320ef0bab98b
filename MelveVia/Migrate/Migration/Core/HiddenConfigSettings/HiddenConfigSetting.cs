/*
 * Holds four settable values: a source export platform, a destination import platform, a property
 * name and a model name. It has no validation or defaults beyond the types' own.
 */
using JetBrains.Annotations;

namespace MelveVia.Migrate.Migration.Core.HiddenConfigSettings;

[PublicAPI]
public class HiddenConfigSetting
{
    private MigrationPlatformExport _source;
    private MigrationPlatformImport _destination;
    private string _propertyName;
    private string _modelName;

    public MigrationPlatformExport Source
    {
        get => _source;
        set => _source = value;
    }

    public MigrationPlatformImport Destination
    {
        get => _destination;
        set => _destination = value;
    }

    public string PropertyName
    {
        get => _propertyName;
        set => _propertyName = value;
    }

    public string ModelName
    {
        get => _modelName;
        set => _modelName = value;
    }
}
