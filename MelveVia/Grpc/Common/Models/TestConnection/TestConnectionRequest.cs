/*
 * Adds test type, an email-send switch, platform connection id and a simple-test-only switch to
 * the base request's configuration id.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Ensure.That;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    public class TestConnectionRequest : BaseTestConnectionRequest
    {
        public TestConnnectionType TestType { get; set; }

        public bool EmailSendTestConnnection { get; set; }

        public int PlatformConnectionId { get; set; }

        public bool SimpleConnectionTestOnly { get; set; }
    }
}
