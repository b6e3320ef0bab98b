using System.Diagnostics;
using NLog;

namespace ObbeNo.Domain.Extensions;

/// <summary>
/// Logs a message, and writes it to the Windows application event log under the migration
/// service's source as well. Where the event log cannot be written (no rights, or no event log
/// at all), the message is only logged.
/// </summary>
public static class EventLogExtensions
{
    public const string EventSource = "CloudMigrationService";

    public static void InfoToEventLog(this Logger logger, string message)
    {
        logger.Info(message);
        WriteEntry(logger, message, EventLogEntryType.Information);
    }

    public static void WarnToEventLog(this Logger logger, string message)
    {
        logger.Warn(message);
        WriteEntry(logger, message, EventLogEntryType.Warning);
    }

    public static void ErrorToEventLog(this Logger logger, Exception exception, string message)
    {
        logger.Error(exception, message);
        WriteEntry(logger, exception == null ? message : $"{message}{Environment.NewLine}{exception}", EventLogEntryType.Error);
    }

    private static void WriteEntry(Logger logger, string message, EventLogEntryType type)
    {
        try
        {
            EventLog.WriteEntry(EventSource, message, type);
        }
        catch (Exception ex)
        {
            logger.Trace(ex, "Failed to write to the event log");
        }
    }
}
