/*
 * Holds the settings of a PST source. All nine properties map only to the Source side, each to a
 * Configuration property spelled exactly like the property itself. The two lists and the two
 * strings start empty, so a new model holds no null for them, and the four bools start false.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to PST files; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsPstArchiveModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "PstArchiveLabel")]
    public string PstArchiveLabel { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "PstSpecialFolderNames")]
    public List<NameValueStringPair> PstSpecialFolderNames { get; set; } = [];

    [ConnectionConfigMap(PlatformConnectionType.Source, "PstArchiveNaming")]
    public PstArchiveNaming PstArchiveNaming { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "PstExcludedItemTypes")]
    public List<string> PstExcludedItemTypes { get; set; } = [];

    /// <summary>
    /// Held as plain text, so no encoding name is checked here, and a new model holds an empty
    /// string.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "PstEncoding")]
    public string PstEncoding { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "PstAutoGenMissingMessageIds")]
    public bool PstAutoGenMissingMessageIds { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "PstAllowDuplicateMessages")]
    public bool PstAllowDuplicateMessages { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "PstIncludeFolderWithMissingContainerClass")]
    public bool PstIncludeFolderWithMissingContainerClass { get; set; }

    /// <summary>
    /// The last of the four bools, all false on a new model unless set.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "PstAllowDrafts")]
    public bool PstAllowDrafts { get; set; }
}
