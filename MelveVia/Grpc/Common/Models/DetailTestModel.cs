/*
 * Holds one test entry's id, title, message and status, and IsGroupSection marks entries that head
 * a group.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models;

public class DetailTestModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public TestStatus Status { get; set; }

    public bool IsGroupSection { get; set; }
}
