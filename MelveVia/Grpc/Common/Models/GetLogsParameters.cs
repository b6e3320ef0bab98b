/*
 * Options for reading logs of a given LogType for one configuration, customer and export user,
 * including the parallel migration settings.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models;

public class GetLogsParameters
{
    /// <summary>
    /// The caller owns this stream; the class only holds the reference.
    /// </summary>
    public Stream Stream { get; set; }
    public LogType LogType { get; set; }
    public string ApplicationName { get; set; }
    public string ConfigurationId { get; set; }
    public string ConfigurationName { get; set; }
    public Guid CustomerId { get; set; }
    public string ExportUserName { get; set; }
    public bool ParallelMigrationMode { get; set; }
    public ParallelMigrationType ParallelMigrationType { get; set; }
}
