/*
 * Declares a base contract with two settable lists of HTTP status codes and a string-returning
 * token identifier method. A non-generic variant extends it with a settable Task, and a generic
 * one with a Task<T>.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    using System.Net;

    #region using

    using System.Collections.Generic;

    #endregion

    public interface IGraphServiceClient : IGraphServiceClientBase
    {
        System.Threading.Tasks.Task Execute { get; set; }
    }

    public interface IGraphServiceClientBase
    {
        List<HttpStatusCode> RetryStatusCodes { get; set; }
        List<HttpStatusCode> SafeStatusCodes { get; set; }

        string GetTokenIdentifier();
    }

    public interface IGraphServiceClient<T> : IGraphServiceClientBase
    {
        System.Threading.Tasks.Task<T> Execute { get; set; }
    }
}
