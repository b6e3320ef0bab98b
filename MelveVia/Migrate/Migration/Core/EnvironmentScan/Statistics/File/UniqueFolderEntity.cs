/*
 * Records one folder by its Id alone, marked as the primary key by attribute.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;

public class UniqueFolderEntity
{
    public UniqueFolderEntity() { }

    [PrimaryKey(true, false, false)]
    public string Id { get; set; }
}
