/*
 * Names the archive whose migration report should be deleted.
 */
namespace MelveVia.Grpc.Common.Models;

public class DeleteMigrationReportRequest : UserContext
{
    public int ArchiveId { get; set; }
}
