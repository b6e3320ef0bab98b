// Stand-in for the Dropbox.Api package (not served): the errors that DropboxService's retry policy reads.
namespace Dropbox.Api.Auth
{
    public class AuthError
    {
        public AuthError(bool invalidAccessToken)
        {
            IsInvalidAccessToken = invalidAccessToken;
        }

        public bool IsInvalidAccessToken { get; }

        public override string ToString() => IsInvalidAccessToken ? "invalid_access_token" : "other";
    }

    public class RateLimitError
    {
        public RateLimitError(ulong retryAfter)
        {
            RetryAfter = retryAfter;
        }

        /// <summary>Seconds to wait.</summary>
        public ulong RetryAfter { get; }
    }
}

namespace Dropbox.Api.Async
{
    public class PollError
    {
        public bool IsInternalError { get; init; }
    }
}
