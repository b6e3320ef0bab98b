/*
 * Names the test task to stop by TaskId, with UserContext fields.
 */
namespace MelveVia.Grpc.Common.Models.TestConnection
{
    public class TestConnectionStopRequest : UserContext
    {
        public string TaskId { get; set; }
    }
}
