using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Export.Spaces;

/// <summary>
/// Interface for exporting Google Spaces.
/// </summary>
public interface IGoogleSpacesExporter
{
    /// <summary>
    /// Exports regular spaces, while direct message spaces are exported by their own method.
    /// </summary>
    void ProcessSpace();
    
    void ProcessDirectMessageSpaces();
}
