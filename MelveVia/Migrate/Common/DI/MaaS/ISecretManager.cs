using System.Threading.Tasks;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common.DI.MaaS
{
    /// <summary>
    /// Represents a service that manages and retrieves secret credentials such as service account keys, access tokens, and identity tokens for secure access to protected resources.
    /// </summary>
    /// <remarks>Implementations of this interface are responsible for securely obtaining and providing authentication materials needed to access external APIs or cloud resources. The interface abstracts the retrieval of service account keys, access and identity tokens, and provides configuration details for credential sources. This allows consumers to interact with secure resources without handling raw secret storage or authentication flows directly. All methods are designed for asynchronous use, and implementations should ensure secure handling of all sensitive data.</remarks>
    public interface ISecretManager
    {
        /// <summary>
        /// Gets the service account JSON string.
        /// </summary>
        string ServiceAccountJson { get; }

        /// <summary>
        /// Gets a value indicating whether application default credentials should be used for authentication.
        /// </summary>
        bool UseApplicationDefaultCredentials { get; }

        /// <summary>
        /// Gets the JSON credentials string, or null if not available.
        /// </summary>
        string JsonCredentialsOrNull { get; }

        /// <summary>
        /// Sets environment credentials for authentication.
        /// </summary>
        void SetEnvironmentCredentials();

        /// <summary>
        /// Retrieves an identity token asynchronously for the specified endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint the token is issued for.</param>
        /// <returns>The identity token.</returns>
        Task<string> GetIdentityTokenAsync(string endpoint);

        /// <summary>
        /// Retrieves an access token asynchronously for the specified scopes.
        /// </summary>
        /// <param name="scopes">The scopes requested for the token.</param>
        /// <returns>The access token.</returns>
        Task<string> GetScopedAccessTokenAsync(IEnumerable<string> scopes);
    }
}
