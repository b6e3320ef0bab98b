using System.Threading.Tasks;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// The implementation takes the service account JSON from the caller on every call instead of
    /// holding it.
    /// </summary>
    public interface IServiceAccountOAuth
    {
        /// <summary>
        /// Retrieves an access token asynchronously using a service account and the specified API URL.
        /// </summary>
        /// <param name="serviceAccountJSon">The service account JSON.</param>
        /// <param name="apiUrl">The API URL.</param>
        /// <returns>The access token or null if not found.</returns>
        Task<string> GetAccessToken(string serviceAccountJSon, string apiUrl);
    }
}
