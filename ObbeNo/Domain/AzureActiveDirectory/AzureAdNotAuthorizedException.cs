namespace ObbeNo.Domain.AzureActiveDirectory;

/// <summary>
/// Azure AD refused the app's request for want of consent; the web API answers it with 202 so
/// that the portal can ask the administrator to grant it.
/// </summary>
public class AzureAdNotAuthorizedException : Exception
{
    public AzureAdNotAuthorizedException() { }

    public AzureAdNotAuthorizedException(string message) : base(message) { }

    public AzureAdNotAuthorizedException(string message, Exception innerException) : base(message, innerException) { }
}
