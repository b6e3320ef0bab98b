/*
 * Creates Takeout document exporters bound to the configuration and user configuration captured at
 * construction; each CreateExporter call returns a new GoogleTakeoutDocumentExporter for the given
 * import name, message type and destination folder processor.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google.Takeout;

internal sealed class TakeoutDocumentExporterFactory : IGoogleTakeoutDocumentExporterFactory
{
    private Configuration configuration;
    private UserConfiguration userConfiguration;

    public TakeoutDocumentExporterFactory(Configuration configuration, UserConfiguration userConfiguration)
    {
        // Rejecting null here means every exporter this factory creates gets non-null
        // configurations.
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));

        this.configuration = configuration;
        this.userConfiguration = userConfiguration;
    }

    public IGoogleTakeoutDocumentExporter CreateExporter(string importName, MessageType type, IDestinationFolderProcessor destinationFolderProcessor)
    {
        return new GoogleTakeoutDocumentExporter(this.configuration, this.userConfiguration, importName, type, destinationFolderProcessor);
    }
}
