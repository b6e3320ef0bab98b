namespace ObbeNo.Common.User;

/// <summary>
/// The messages a refused log-in or session request answers with; they say no more than that it
/// failed.
/// </summary>
public static class InvalidResponseMessages
{
    public const string UsernameOrLoginInvalid = "Username or password is invalid.";

    public const string UnknowErrorTryAgain = "Unknown error, please try again.";
}
