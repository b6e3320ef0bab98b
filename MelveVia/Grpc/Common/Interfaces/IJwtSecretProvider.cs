namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Provides JWT token authentication configuration parameters
    /// </summary>
    public interface IJwtSecretProvider
    {
        /// <summary>
        /// Gets the token secret key.
        /// </summary>
        /// <returns></returns>
        byte[] GetSecretKey();

        /// <summary>
        /// Gets the token issuer.
        /// </summary>
        /// <returns></returns>
        string GetIssuer();

        /// <summary>
        /// Gets the token audience.
        /// </summary>
        /// <returns></returns>
        string GetAudience();

        /// <summary>
        /// Gets the key identifier
        /// </summary>
        /// <returns></returns>
        string GetKeyId();

        /// <summary>
        /// Invalidate toke with specific identifier - will force to create new one on first token request.
        /// </summary>
        void Invalidate();
    }
}
