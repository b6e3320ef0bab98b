using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to mail archive files (mbox or eml), as a request gives them.
/// </summary>
public class MailArchiveSettingsParams : IPlatformConnectionSettingsParams
{
    public FileSystemArchiveDestinationFolderType ArchiveLabelMethod { get; set; }

    public string ArchiveLabel { get; set; } = string.Empty;

    public FileSystemArchiveFormatType MailArchiveFormatType { get; set; }

    public List<NameValueStringPair> SpecialFolderNames { get; set; } = [];

    public bool AutoGenerateMissingMessageIds { get; set; }
}
