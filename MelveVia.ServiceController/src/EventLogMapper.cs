using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using EventLogEntry = MelveVia.Grpc.Common.Models.EventLogEntry;

/// <summary>
/// Provides functionality to read and filter events from Windows Event Logs on a server machine.
/// </summary>
/// <remarks>This class enables querying the Application event log, applying filters by severity and date, and
/// paginating results for efficient retrieval. All returned dates and times are in UTC. The class is static and does
/// not maintain state between calls.</remarks>
internal static class EventLogMapper
{
    /// <summary>
    /// Retrieves a paginated list of event log entries from the Application log, optionally filtered by severity and
    /// time.
    /// </summary>
    /// <param name="maxRecords">The maximum number of event log entries to return in the current page. Must be a positive integer.</param>
    /// <param name="pageToken">An optional time-based token indicating where to resume reading events. If not specified, retrieval begins
    /// from the current time and proceeds backwards. The format must match the required time pattern.</param>
    /// <param name="minSeverity">The minimum severity level of events to include in the results. Events with a severity lower than this value
    /// are excluded.</param>
    /// <returns>An EventLogsPage containing the matching event log entries and a token for retrieving the next page of
    /// results, if available.</returns>
    public static EventLogsPage ReadEventLogs(string logName, string pageToken, int maxRecords, EventLogLevel minSeverity)
    {
        var result = new EventLogsPage();

        // Optional severity filter
        var levelFilter = MapSeverityToLevel(minSeverity);
        
        var severityFilter = 
            levelFilter.HasValue 
                ? $" and Level<={levelFilter.Value}" 
                : string.Empty; 

        // Read from the end backwards (UTC)
        if (string.IsNullOrEmpty(pageToken))
        {
            pageToken = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");
        }
        else
        {
            if (!DateTime.TryParseExact(
                    pageToken,
                    "yyyy-MM-ddTHH:mm:ss.fffffffZ",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out var pageTime))
            {
                throw new ArgumentException("The page token does not match the required time pattern.", nameof(pageToken));
            }

            pageToken = pageTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
        }

        var xPathQuery = $"*[System[Provider[@Name={ToXPathLiteral(logName)}] and TimeCreated[@SystemTime<='{pageToken}']{severityFilter}]]";
        // XPath filter: only events at or before the provided pageToken (inclusive)
        var query = new EventLogQuery("Application", PathType.LogName, xPathQuery);
        query.ReverseDirection = true; // newest to oldest

        using var reader = new EventLogReader(query);

        for (EventRecord? eventRecord = reader.ReadEvent(); eventRecord != null; eventRecord = reader.ReadEvent())
        {
            if (result.Events.Count < maxRecords)
            {
                result.Events.Add(MapEntry(eventRecord));
            }
            else
            {
                // We have one extra record we don't return: its TimeCreated is the boundary for the next page
                result.NextPageToken = 
                    eventRecord.TimeCreated?.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");
                eventRecord.Dispose();
                break;
            }

            eventRecord.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Wraps a value in quotes so that it is read as a single XPath string literal.
    /// </summary>
    private static string ToXPathLiteral(string value)
    {
        value ??= string.Empty;

        if (!value.Contains('\''))
        {
            return $"'{value}'";
        }

        if (!value.Contains('"'))
        {
            return $"\"{value}\"";
        }

        throw new ArgumentException("The log name cannot contain both single and double quotes.", nameof(value));
    }

    /// <summary>
    /// Maps an EventRecord instance to an EventLogEntry object containing selected event log information.
    /// </summary>
    /// <param name="eventRecord">The EventRecord instance to map. Must not be null.</param>
    /// <returns>An EventLogEntry object populated with the event's creation time, formatted message description,  and severity
    /// level. If the event's creation time is unavailable, the minimum UTC date is used.</returns>
    private static EventLogEntry MapEntry(EventRecord eventRecord)
    {
        return new EventLogEntry
        {
            DateTime = eventRecord.TimeCreated?.ToUniversalTime() ?? DateTime.MinValue,
            Message = eventRecord.FormatDescription() ?? string.Empty,
            Level = MapLevelToSeverity(eventRecord.Level)
        };
    }

    /// <summary>
    /// Maps an <see cref="EventLogLevel"/> value to its corresponding Windows event log level represented as an integer.
    /// </summary>
    /// <remarks>The returned integer values correspond to the Windows event log level constants: <c>1</c>
    /// (Critical), <c>2</c> (Error), <c>3</c> (Warning), and <c>4</c> (Information).</remarks>
    /// <param name="severity">The <see cref="EventLogLevel"/> value to convert. Must be <see cref="EventLogLevel.Error"/>,
    /// <see cref="EventLogLevel.Warn"/>, <see cref="EventLogLevel.Info"/>, <see cref="EventLogLevel.Critical"/>.</param>
    /// <returns>An <see cref="int"/> value representing the equivalent Windows event log level: <c>1</c> for Critical, <c>2</c>
    /// for Error, <c>3</c> for Warning, or <c>4</c> for Information.</returns>
    private static int? MapSeverityToLevel(EventLogLevel severity)
    {
        return severity switch
        {
            EventLogLevel.Critical => 1,
            EventLogLevel.Error => 2,
            EventLogLevel.Warn => 3,
            EventLogLevel.Info => 4,
            _ => null
        };
    }

    /// <summary>
    /// Maps a nullable event log level value to its corresponding <see cref="EventLogLevel"/> enumeration value.
    /// </summary>
    /// <remarks>Unrecognized or missing log level values are interpreted as
    /// <c>EventLogLevel.None</c>.</remarks>
    /// <param name="level">A nullable byte value representing the event log level. Valid values are 1 (Critical), 2 (Error), 3 (Warning), 4
    /// (Information) and 5 (Verbose). If <c>null</c> or an unrecognized value is provided, the method returns
    /// <c>EventLogLevel.None</c>.</param>
    /// <returns>An instance of <c>EventLogLevel</c> representing the specified log level, or <c>EventLogLevel.None</c> if the
    /// input is <c>null</c> or does not match a known level.</returns>
    private static EventLogLevel MapLevelToSeverity(byte? level)
    {
        return level switch
        {
            1 => EventLogLevel.Critical,
            2 => EventLogLevel.Error,
            3 => EventLogLevel.Warn,
            4 => EventLogLevel.Info,
            5 => EventLogLevel.Info, // Verbose exists but we expose Info as minimum file-log level
            _ => EventLogLevel.None
        };
    }
}
