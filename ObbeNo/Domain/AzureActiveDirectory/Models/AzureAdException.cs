namespace ObbeNo.Domain.AzureActiveDirectory.Models;

/// <summary>
/// Azure AD refused or could not answer a request; its message is shown to the user.
/// </summary>
public class AzureAdException : Exception
{
    public AzureAdException(string message) : base(message) { }

    public AzureAdException(string message, Exception innerException) : base(message, innerException) { }
}
