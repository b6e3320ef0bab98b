namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The RRULE pieces that ExchangeWebDavICalHelper builds a recurrence from (RFC 5545). Each
    /// frequency piece ends where the next part (BYDAY, BYSETPOS, UNTIL or COUNT) may follow.
    /// </summary>
    public static class IcsConstants
    {
        public const string FreqDaily = "FREQ=DAILY;INTERVAL={0};";
        public const string FreqWeekly = "FREQ=WEEKLY;INTERVAL={0}";
        public const string FreqMonthly = "FREQ=MONTHLY;INTERVAL={0}";
        public const string FreqMonthlyNth = "FREQ=MONTHLY;INTERVAL={0};BYMONTHDAY={1};";
        public const string FreqYearly = "FREQ=YEARLY;BYMONTH={0};BYMONTHDAY={1};";
        public const string FreqYearlyNth = "FREQ=YEARLY;BYMONTH={0}";
        public const string FreqByDay = ";BYDAY=";
        public const string FreqByDayNth = ";BYSETPOS={0};";
        public const string RRuleUntil = "UNTIL={0}";
        public const string RRuleCount = "COUNT={0}";

        /// <summary>
        /// The position of the last occurrence in a month.
        /// </summary>
        public const string IcalLast = "-1";

        public const string IcsMonday = "MO";
        public const string IcsTuesday = "TU";
        public const string IcsWednesday = "WE";
        public const string IcsThursday = "TH";
        public const string IcsFriday = "FR";
        public const string IcsSaturday = "SA";
        public const string IcsSunday = "SU";
    }
}
