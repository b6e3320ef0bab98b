namespace ObbeNo.Domain.Utils;

/// <summary>
/// Messages the web API's helpers answer a failed request with.
/// </summary>
public static class ExceptionMessage
{
    public const string INVALID_REQUEST = "Invalid request.";
}
