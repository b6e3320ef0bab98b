/*
 * Converts between date strings, People API Date objects and DateTime values, treating a null Date
 * and the epoch time as "no date". FromString parses text and clears a year the text never gave.
 * FromDate fills missing parts with 1 and falls back to the epoch. FromDateTime maps a DateTime
 * back, returning null for the epoch.
 */
using Google.Apis.PeopleService.v1.Data;
using System;

namespace MelveVia.Migrate.Migration.Google.PeopleApi
{
    public static class PersonDateConverter
    {
        public static Date FromString(string date)
        {
            Date value = null;
            if (!string.IsNullOrEmpty(date) && DateTime.TryParse(date, out DateTime result))
            {
                value = new Date()
                {
                    Day = result.Day,
                    Month = result.Month,
                    Year = result.Year
                };

                // A parsed string without a year yields year 1, or the current year when it gives
                // only month and day; either is stored as "no year" rather than as a real year.
                if (value.Year == 1 || (value.Year == DateTime.Now.Year && !date.Contains(value.Year.ToString())))
                {
                    value.Year = null;
                }
            }
            return value;
        }

        public static DateTime FromDate(Date date)
        {
            DateTime value = Common.DateTimeUtility.EpochTime;

            try
            {
                // A Date whose parts are all null counts as empty and yields the epoch.
                if (date != null && (date.Day.HasValue || date.Month.HasValue || date.Year.HasValue))
                {
                    var day = date.Day ?? 1;
                    int month = date.Month ?? 1;
                    // Missing parts default to 1, so Month 3 with Day 14 and no Year gives
                    // 0001-03-14.
                    int year = date.Year ?? 1;

                    // An impossible date such as Month 2, Day 30 throws here, and the empty catch
                    // keeps the epoch.
                    value = new DateTime(year, month, day);
                }
            }
            catch { }

            return value;
        }

        public static Date FromDateTime(DateTime dateTime)
        {
            Date date = null;
            try
            {
                // The epoch maps back to null, mirroring FromDate.
                if (dateTime != Common.DateTimeUtility.EpochTime)
                {
                    var day = dateTime.Day;
                    int month = dateTime.Month;
                    int year = dateTime.Year;

                    date = new Date()
                    {
                        Day = day,
                        Month = month,
                        Year = year
                    };
                }
            }
            catch { }

            return date;
        }
    }
}
