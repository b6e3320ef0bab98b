/*
 * Builds Exchange search restrictions from the configured date ranges for email, calendar and task
 * queries. Each restriction is an And of an inclusive lower bound and an inclusive upper bound.
 */
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan;

public static class ConfigurationExtensions
{
    public static Restriction ToEmailRestriction(this Configuration configuration)
    {
        // Both bounds test the sent time, so a message sent exactly on EmailFromDate or
        // EmailToDate is included.
        var fromDateTime =
            new IsGreaterThanOrEqualTo(MessagePropertyPath.SentTime,
                configuration.EmailFromDate);
        var toDateTime =
            new IsLessThanOrEqualTo(MessagePropertyPath.SentTime, configuration.EmailToDate);
        return new And(fromDateTime, toDateTime);
    }

    /// <summary>
    /// The lower bound tests the start time and the upper bound tests the end time, so an
    /// appointment must lie wholly inside the range. One that starts before AppointmentsFromDate or
    /// ends after AppointmentsToDate is excluded.
    /// </summary>
    public static Restriction ToCalendarRestriction(this Configuration configuration)
    {
        var fromDateTime =
            new IsGreaterThanOrEqualTo(AppointmentPropertyPath.StartTime,
                configuration.AppointmentsFromDate);
        var toDateTime =
            new IsLessThanOrEqualTo(AppointmentPropertyPath.EndTime, configuration.AppointmentsToDate);
        return new And(fromDateTime, toDateTime);
    }

    /// <summary>
    /// Tasks are filtered on their creation time, using the appointment date settings as the range.
    /// </summary>
    public static Restriction ToTaskRestriction(this Configuration configuration)
    {
        var fromDateTime = new IsGreaterThanOrEqualTo(ItemPropertyPath.CreatedTime,
            configuration.AppointmentsFromDate);
        var toDateTime = new IsLessThanOrEqualTo(ItemPropertyPath.CreatedTime,
            configuration.AppointmentsToDate);
        return new And(fromDateTime, toDateTime);
    }
}
