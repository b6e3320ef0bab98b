using MelveVia.Grpc.Common.Models.TestConnection;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for handling test connections and permissions
    /// </summary>
    public interface ITestConnectionService
    {
        /// <summary>
        /// Starts a connection and permission test session
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Start connection and permission test response</returns>
        Task<TestStartModel> StartTest(TestConnectionRequest request);

        /// <summary>
        /// Gets a connection and permission test progress report
        /// </summary>
        /// <param name="request"></param>
        /// <returns>The connection and permission test progress report</returns>
        Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request);

        /// <summary>
        /// Stops a connection and permission test session 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task Stop(TestConnectionStopRequest request);
    }
}
