namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Provider of JWT tokens for client requests.
    /// </summary>
    public interface IServiceJwtProvider
    {
        /// <summary>
        /// Gets the JWT token.
        /// </summary>
        /// <param name="forceRefresh">If true, a fresh token will be generated.</param>
        /// <returns>The JWT token string.</returns>
        string GetToken(bool forceRefresh = false);
    }
}
