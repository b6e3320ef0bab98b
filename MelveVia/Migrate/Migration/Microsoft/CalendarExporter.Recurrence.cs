using MelveVia.Migrate.Migration.Core;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft;

internal sealed partial class CalendarExporter
{
    /// <summary>
    /// The recurrence text of a series master: its DTSTART/DTEND lines and RRULE, then one EXDATE
    /// line per moved or cancelled occurrence found among the series' instances in the export
    /// window. Null when the pattern gives no rule.
    /// </summary>
    private async Task<string?> BuildRecurrenceRuleAsync(Event evt, InternalAppointment internalEvent, Calendar graphCalendar, DateTime dateFrom, DateTime dateTo)
    {
        string? rule = CalculateRecurringPatternSupport(evt, internalEvent);
        if (rule == null)
        {
            return null;
        }

        List<Event>? instances = await _graphService.Events.GetEventInstancesAsync(v2BridgeUserId, graphCalendar.Id!, evt.Id, dateFrom, dateTo);
        return rule + BuildExceptionPairs(evt, instances ?? new List<Event>(), internalEvent);
    }
}
