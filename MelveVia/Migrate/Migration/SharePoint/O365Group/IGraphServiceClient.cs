/*
 * Contracts for a Graph client that carries its work as a settable task, alongside lists of HTTP
 * status codes marked for retry or as safe, and a token identifier.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    public interface IGraphServiceClientBase
    {
        List<HttpStatusCode> RetryStatusCodes { get; set; }

        List<HttpStatusCode> SafeStatusCodes { get; set; }

        string GetTokenIdentifier();
    }

    public interface IGraphServiceClient : IGraphServiceClientBase
    {
        Task Execute { get; set; }

    }

    /// <summary>
    /// Generic variant whose task yields a result of type T instead of none.
    /// </summary>
    public interface IGraphServiceClient<T> : IGraphServiceClientBase
    {
        Task<T> Execute { get; set; }

    }
}
