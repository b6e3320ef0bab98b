/*
 * Checks how GrpcServiceExecuter counts failed calls. Each test drives ExecuteAsync with a
 * delegate that throws an RpcException carrying a chosen status code. It counts how often
 * OnDeadlineErrorOverEvent fires, both with tracking switched on through the constructor and with
 * the default constructor.
 */
using Grpc.Core;
using MelveVia.Grpc.Common.Utils;
using Xunit;

namespace MelveVia.Tests.Grpc
{
    // The primary client runs its calls through an executer that keeps track of deadline failures.
    public class GrpcServiceExecuterTests
    {
        /// <summary>
        /// Runs one failing call and checks that the executer rethrows the very same RpcException
        /// instance, not a wrapper, so each call adds exactly one failure with the given code.
        /// </summary>
        private static async Task Fail(GrpcServiceExecuter executer, StatusCode code)
        {
            var error = new RpcException(new global::Grpc.Core.Status(code, "call failed"));
            var thrown = await Assert.ThrowsAsync<RpcException>(() =>
                executer.ExecuteAsync<object, int>(_ => throw error, new object(), "Action/Method: Test"));
            Assert.Same(error, thrown);
        }

        [Fact]
        public async Task Reports_once_when_deadline_failures_reach_the_limit_and_ignores_other_failures()
        {
            var executer = new GrpcServiceExecuter(true, 3600, 3);
            var raised = 0;
            executer.OnDeadlineErrorOverEvent += (_, _) => raised++;

            await Fail(executer, StatusCode.DeadlineExceeded);
            await Fail(executer, StatusCode.Unavailable);
            await Fail(executer, StatusCode.DeadlineExceeded);
            // Two DeadlineExceeded failures so far; the Unavailable one between them must not
            // count, or the third failure would already have reached the limit of 3.
            Assert.Equal(0, raised);

            await Fail(executer, StatusCode.DeadlineExceeded);
            await Fail(executer, StatusCode.DeadlineExceeded);
            Assert.Equal(1, raised);
        }

        [Fact]
        public async Task Keeps_no_track_unless_asked_and_refuses_a_missing_request()
        {
            // The default constructor keeps no deadline count: six DeadlineExceeded failures in a
            // row still raise nothing.
            var executer = new GrpcServiceExecuter();
            var raised = 0;
            executer.OnDeadlineErrorOverEvent += (_, _) => raised++;

            for (var i = 0; i < 6; i++)
            {
                await Fail(executer, StatusCode.DeadlineExceeded);
            }

            Assert.Equal(0, raised);
            // A null request is refused with ArgumentNullException instead of being handed to the
            // delegate.
            await Assert.ThrowsAsync<ArgumentNullException>(() => executer.ExecuteAsync<object, int>(_ => Task.FromResult(1), null, "Action/Method: Test"));
        }
    }
}
