using Chilkat;

namespace MelveVia.Migrate.Migration.Core;

public static class Rfc822DateParser
{
    /// <summary>
    ///     Return the RC822 date parsed to <see cref="DateTime" /> or null if there was a parsing issue
    /// </summary>
    /// <param name="dateHeader"></param>
    /// <param name="emailDate"></param>
    /// <returns></returns>
    public static bool TryParse(string dateHeader, out DateTime? emailDate)
    {
        // A fresh parser object per call, so concurrent callers share no state.
        CkDateTime dateTime = new();
        if (dateTime.SetFromRfc822(dateHeader))
        {
            // Ticks are requested in UTC (false means not local), so the result is tagged
            // DateTimeKind.Utc to match.
            emailDate = new DateTime(dateTime.GetAsDateTimeTicks(false), DateTimeKind.Utc);
            return true;
        }

        // On failure the out value is null and the method returns false; callers must check the
        // return before using the date.
        emailDate = null;
        return false;
    }
}
