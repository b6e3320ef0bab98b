/*
 * Event payload naming an archived project that was deleted.
 */
namespace MelveVia.Grpc.Common.Models.Events;

public class ArchivedProjectDeletedInfo
{
    public Guid ProjectId { get; set; }
}
