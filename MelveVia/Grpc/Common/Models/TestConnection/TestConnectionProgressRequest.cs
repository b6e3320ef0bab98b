/*
 * Names a test task by TaskId, inheriting the caller's UserContext fields.
 */
namespace MelveVia.Grpc.Common.Models.TestConnection
{
    public class TestConnectionProgressRequest : UserContext
    {
        public string TaskId { get; set; }
    }
}
