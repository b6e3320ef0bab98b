/*
 * Status record for an import of migration items, keyed by a string configuration id.
 */
namespace MelveVia.Grpc.Common.Models;

public class ImportMigrationItemsStatus
{
    public DateTime StartTime { get; set; }

    public string ConfigurationId { get; set; }

    public bool Completed { get; set; }

    public Status Status { get; set; }
}
