/*
 * Holds three lowercase event status strings as constants, which the compiler copies into every
 * caller.
 */
namespace MelveVia.Migrate.Migration.Google;

public static class GoogleEventStatus
{
    public const string Confirmed = "confirmed";
    public const string Tentative = "tentative";
    public const string Cancelled = "cancelled";
}
