/*
 * Carries a request's settings for a PST file connection and checks none of them. The two lists
 * start empty rather than null, so code can enumerate them when nothing sets them, and the flags
 * start false.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to PST files, as a request gives them.
/// </summary>
public class PstArchiveSettingsParams : IPlatformConnectionSettingsParams
{
    public string ArchiveLabel { get; set; } = string.Empty;

    public List<NameValueStringPair> PstSpecialFolderNames { get; set; } = [];

    public PstArchiveNaming ArchiveLabelMethod { get; set; }

    public List<string> ExcludedItemClasses { get; set; } = [];

    public string PstEncoding { get; set; } = string.Empty;

    public bool AutoGenerateMissingMessageIds { get; set; }

    public bool AllowDuplicateMessages { get; set; }

    public bool IncludeFoldersWithMissingContainerIds { get; set; }

    public bool MigrateDrafts { get; set; }
}
