/*
 * Turns a GoogleApiException into one log line that holds the HTTP status and every error reason
 * and message the API returned.
 */
using Google;
using System.Linq;
using System.Text;

internal static class GoogleExceptionExtensions
{
    /// <summary>
    /// Gets the message for displaying in the log from a googleApiException
    /// </summary>
    /// <param name="ex"></param>
    /// <returns></returns>
    public static string ToDetailedMessage(this GoogleApiException ex)
    {
        if (ex.Error?.Errors != null && ex.Error.Errors.Any())
        {
            StringBuilder errors = new StringBuilder();
            var sep = "";
            foreach (var error in ex.Error?.Errors)
            {
                errors.Append(sep);
                errors.Append($"[{error.Reason}] {error.Message}");
                sep = ", ";
            }

            // Example: a 403 with two errors gives "[403] Forbidden: [r1] m1, [r2] m2". The
            // exception's own message is appended only when that text does not already contain it.
            var message = $"[{(int)ex.HttpStatusCode}] {ex.HttpStatusCode}: {errors}";
            if (!message.Contains(ex.Message))
            {
                message += " " + ex.Message;
            }

            return message;
        }

        // Used when the response carried no structured errors. The format is "[code] status:
        // message".
        return $"[{(int)ex.HttpStatusCode}] {ex.HttpStatusCode}: {ex.Message}";
    }

}
