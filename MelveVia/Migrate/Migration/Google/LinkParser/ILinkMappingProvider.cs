/*
 * Looks up source-to-destination document mappings and reports whether an id is already a
 * destination id.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

public interface ILinkMappingProvider
{
    int Count { get; }

    bool TryGetMapping(string sourceFileId, out DocumentMappingEntry? mapping);

    bool IsDestinationId(string fileId);
}
