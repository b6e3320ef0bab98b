/*
 * Query options for fetching migration results: customer folder, user, paging, a search text,
 * parallel migration type and a result-status filter.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models;

public class GetResultsParameters
{
    public string ApplicationName { get; set; }
    public string CustomerFolderPath { get; set; }
    public string UserId { get; set; }
    public Paging Paging { get; set; }
    public string Search { get; set; }
    public ParallelMigrationType ParallelMigrationType { get; set; }
    public MigrationResultType MigrationItemStatus { get; set; }
}
