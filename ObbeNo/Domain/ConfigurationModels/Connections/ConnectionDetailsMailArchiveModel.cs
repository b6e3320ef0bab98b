using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to mail archive files (mbox or eml); each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsMailArchiveModel : ConnectionsDetailsBase
{
    [ConnectionConfigMap(PlatformConnectionType.Source, "FileSystemArchiveDestinationFolderType")]
    public FileSystemArchiveDestinationFolderType DestinationFolderType { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "FileSystemArchiveLabel")]
    public string ArchiveLabel { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "FileSystemArchiveFormatType")]
    public FileSystemArchiveFormatType FormatType { get; set; }

    [ConnectionConfigMap(PlatformConnectionType.Source, "FileSystemArchiveSpecialFolderNames")]
    public List<NameValueStringPair> SpecialFolderNames { get; set; } = [];

    [ConnectionConfigMap(PlatformConnectionType.Source, "FileSystemArchiveAutoMessageIds")]
    public bool AutoMessageIds { get; set; }
}
