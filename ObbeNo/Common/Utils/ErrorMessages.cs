/*
 * Fixed message texts. UserWithId and WasNotFound are fragments with no spaces at their ends, and
 * WhiteSpace is the single space that goes between parts.
 */
namespace ObbeNo.Common.Utils;

/// <summary>
/// Messages of the user-profile requests.
/// </summary>
public static class ErrorMessages
{
    public const string ContactSystemAdministrator = "The request failed; please contact your system administrator.";

    public const string ArgumentCannotBeNull = "The argument cannot be null.";

    public const string UserWithId = "The user with id";

    public const string WasNotFound = "was not found.";

    public const string WhiteSpace = " ";
}
