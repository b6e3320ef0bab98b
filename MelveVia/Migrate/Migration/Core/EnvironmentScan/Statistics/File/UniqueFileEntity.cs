/*
 * Records one file by Id together with its Size; the PrimaryKey attribute marks Id as the key.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;

public class UniqueFileEntity
{
    public UniqueFileEntity() { }

    [PrimaryKey(true, false, false)]
    public string Id { get; set; }
    public long Size { get; set; }
}
