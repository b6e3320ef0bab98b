using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Services.Services
{
    public partial class MigrationServiceImplementation
    {
        /// <summary>
        /// Runs one RPC handler through the service executer, which traces it and logs and rethrows
        /// a failure under the RPC's name.
        /// </summary>
        private Task<TResponse> ExecuteAsync<TResponse>(object request, Func<Task<TResponse>> action, [CallerMemberName] string rpcName = "")
        {
            return GetServiceExecuter().ExecuteAsync(_ => action(), request, BuildErrorMessage(rpcName));
        }

        /// <summary>
        /// The same, for the read-only queries that hand no request to the executer.
        /// </summary>
        private Task<TResponse> ExecuteAsync<TResponse>(Func<Task<TResponse>> action, [CallerMemberName] string rpcName = "")
        {
            return ExecuteAsync(new object(), action, rpcName);
        }
    }
}
