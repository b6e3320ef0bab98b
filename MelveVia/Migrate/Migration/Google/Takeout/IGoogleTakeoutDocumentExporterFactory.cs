/*
 * Declares the factory contract for creating a Takeout document exporter for one message of a
 * given type.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Google.Takeout;

public interface IGoogleTakeoutDocumentExporterFactory
{
    /// <summary>
    /// The destination folder processor is optional and defaults to null.
    /// </summary>
    IGoogleTakeoutDocumentExporter CreateExporter(string messageId, MessageType messageType, IDestinationFolderProcessor destinationFolderProcessor = null);
}
