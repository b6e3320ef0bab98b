/*
 * Reads a user's Outlook calendar events through the Microsoft Graph SDK client held in
 * GraphService.Application, and looks up cancelled occurrences of recurring events. The two list
 * methods send one request with Prefer headers, filter or window options and a retry option, then
 * drain every page through PageIterator into one list. The cancelled-occurrence lookup removes
 * duplicate ids, splits them into groups of 20, sends each group as one Graph batch POST, and maps
 * each sub-response back to its id through step ids recorded while the batch was built. Apart from
 * cancellation, a failure for one id or for a whole group goes to the optional callback and is
 * stored as an empty list, so each distinct id gets an entry.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using MoreLinq;
using Constants = MelveVia.Migrate.Migration.Microsoft.Constants;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Interfaces = MelveVia.Migrate.Migration.Microsoft.Interfaces;

/// <inheritdoc cref="Interfaces.IEventsService" />
internal sealed class CalendarEventsService : GraphBaseService, Interfaces.IEventsService
{
    /// <inheritdoc cref="Interfaces.IEventsService" />
    public CalendarEventsService(Interfaces.IGraphConfigurationResolver tenants, GraphService graphService) : base(tenants,
        graphService)
    {
    }

    /// <inheritdoc cref="Interfaces.IEventsService.GetCalendarEventsAsync(string,string,DateTime?,DateTime?,List{string},CancellationToken)" />
    public async Task<List<Event>> GetCalendarEventsAsync(string userId, string calendarId, DateTime? startDate = null,
        DateTime? endDate = null, List<string>? selectedProperties = null, CancellationToken cancellationToken = default)
    {
        var eventCollection = await GraphService.Application.Users[userId].Calendars[calendarId].Events.GetAsync(
            requestConfiguration =>
            {
                // Both values are added under the same Prefer header name, so the second add keeps
                // the first preference instead of replacing it.
                requestConfiguration.Headers.Add(Constants.Prefer, Constants.Events);
                requestConfiguration.Headers.Add(Constants.Prefer, Constants.OutlookTimezone);

                // Assigning a new list replaces any options already on the request with one retry
                // option that allows up to 10 retries and is tagged with the user and calendar
                // ids.
                requestConfiguration.Options =
                [
                    GraphService.RetryHandlerOption(
                        $"GetCalendarEvents {nameof(userId)} {nameof(calendarId)} {userId} {calendarId}",
                        maxRetry: 10)
                ];

                // A filter clause is built only for each bound that is given, and the clauses are
                // joined with "and"; for example, passing only endDate yields a single "le" clause
                // with no join.
                if (startDate.HasValue || endDate.HasValue)
                {
                    var filters = new List<string>();
                    if (startDate.HasValue)
                        filters.Add($"{Constants.StartTime}/{Constants.DateTime} ge '{startDate.Value.ToString(Constants.DateTimeFormatOffset)}'");
                    if (endDate.HasValue)
                        filters.Add($"{Constants.EndTime}/{Constants.DateTime} le '{endDate.Value.ToString(Constants.DateTimeFormatOffset)}'");

                    requestConfiguration.QueryParameters.Filter = string.Join(" and ", filters);
                }

                // A null or empty list leaves Select unset, so the service returns its default
                // property set.
                if (selectedProperties is { Count: > 0 })
                    requestConfiguration.QueryParameters.Select = selectedProperties.ToArray();

                // This sets the page size; the page iterator below still follows later pages, so
                // more than 1000 events can be returned.
                requestConfiguration.QueryParameters.Top = 1000;
            },
            cancellationToken: cancellationToken);


        // A missing response or page body gives an empty list rather than null.
        if (eventCollection?.Value == null)
            return new List<Event>();

        var allEvents = new List<Event>();

        // The iterator goes through the first page and then requests each following page; the
        // callback returns true so iteration never stops early.
        var pageIterator = PageIterator<Event, EventCollectionResponse>.CreatePageIterator(
            GraphService.Application,
            eventCollection,
            @event =>
            {
                allEvents.Add(@event);
                return true;
            });

        // allEvents is filled only by the callback, so iteration must finish before the list is
        // returned.
        await pageIterator.IterateAsync(cancellationToken);

        return allEvents;
    }

    /// <inheritdoc cref="Interfaces.IEventsService.GetEventAsync(string,string,string,CancellationToken)" />
    public async Task<Event?> GetEventAsync(string userId, string calendarId, string? eventId,
        CancellationToken cancellationToken = default)
    {
        // Fetches one event with its default properties; the result is null when the SDK returns
        // no body.
        return await GraphService.Application.Users[userId].Calendars[calendarId].Events[eventId].GetAsync(
            requestConfiguration =>
            {
                requestConfiguration.Headers.Add(Constants.Prefer, Constants.OutlookTimezone);
                requestConfiguration.Options =
                [
                    GraphService.RetryHandlerOption($"GetEvent {nameof(userId)} {nameof(calendarId)} {userId} {calendarId} {eventId}",
                        maxRetry: 10)
                ];
            }, cancellationToken: cancellationToken);
    }

    /// <inheritdoc cref="Interfaces.IEventsService.GetEventInstancesAsync(string,string,string,DateTime?,DateTime?,CancellationToken)" />
    public async Task<List<Event>?> GetEventInstancesAsync(string userId, string calendarId, string? eventId,
        DateTime? startDate = null, DateTime? endDate = null, CancellationToken cancellationToken = default)
    {
        // Lists the occurrences of the given event, reading only the properties selected below.
        var event1 = await GraphService.Application.Users[userId].Calendars[calendarId].Events[eventId].Instances.GetAsync(requestConfiguration =>
        {
            requestConfiguration.Options =
            [
                GraphService.RetryHandlerOption($"GetEventInstances {nameof(userId)} {nameof(calendarId)} {nameof(eventId)} {userId} {calendarId} {eventId}",
                    maxRetry: 10)
            ];
            requestConfiguration.QueryParameters.Select =
            [
                Constants.Subject, Constants.ICalUid, Constants.Start, Constants.End,
                Constants.Importance, Constants.IsAllDay, Constants.IsOrganizer
            ];
            requestConfiguration.Headers.Add(Constants.Prefer, Constants.EventInstances);
            requestConfiguration.Headers.Add(Constants.Prefer, Constants.OutlookTimezone);

            // The time window is applied only when both bounds are given; a single bound on its
            // own is ignored.
            if (startDate.HasValue && endDate.HasValue)
            {
                requestConfiguration.QueryParameters.StartDateTime =
                    startDate.Value.ToString(Constants.DateTimeFormatOffset);
                requestConfiguration.QueryParameters.EndDateTime = endDate.Value.ToString(Constants.DateTimeFormatOffset);
            }

            requestConfiguration.QueryParameters.Top = 1000;
        }, cancellationToken);

        // Although the return type allows null, a missing response gives an empty list.
        if (event1?.Value == null) return new List<Event>();

        var allInstances = new List<Event>();

        var pageIterator = PageIterator<Event, EventCollectionResponse>.CreatePageIterator(
            GraphService.Application,
            event1,
            @event =>
            {
                allInstances.Add(@event);
                return true;
            });

        await pageIterator.IterateAsync(cancellationToken);

        return allInstances;
    }

    /// <inheritdoc cref="Interfaces.IEventsService.GetCancelledOccurrencesBatchAsync(string,IReadOnlyList{string},Action{string,Exception},CancellationToken)" />
    public async Task<IDictionary<string, IList<string>>> GetCancelledOccurrencesBatchAsync(
        string userId,
        IReadOnlyList<string> ids,
        Action<string, Exception>? onError = null, // optional: log/report failures per id
        CancellationToken cancellationToken = default)
    {
        var result = new Dictionary<string, IList<string>>();

        // Null or empty input sends no requests and returns an empty dictionary.
        if (ids == null || ids.Count == 0) return result;

        // Distinct stops a repeated id from taking two steps in a batch; for example, 45 distinct
        // ids become groups of 20, 20 and 5, and each group is awaited before the next is sent.
        foreach (var chunk in ids.Distinct().Batch(20))
        {
            await FetchChunkAsync(userId, chunk.ToList(), result, onError, cancellationToken);
        }

        return result;
    }

    /// <summary>
    /// Sends one batch for the group and writes one entry per id into sink, which is shared across
    /// all groups.
    /// </summary>
    private async Task FetchChunkAsync(string userId,
        IList<string> chunkIds,
        IDictionary<string, IList<string>> sink,
        Action<string, Exception>? onError,
        CancellationToken ct)
    {
        // Sub-responses are keyed by step id, so each step id must be linked to its event id
        // before the batch is sent.
        var stepIdToEventId = new Dictionary<string, string>();

        BatchResponseContentCollection responses;
        try
        {
            // Build batch of GETs: one per Graph API id/event in the chunk
            var batch = new BatchRequestContentCollection(GraphService.Application);

            // 1) Add batch steps for this chunk
            foreach (var eventId in chunkIds)
            {
                // Build base RequestInformation for GET /users/{id}/events/{id}
                var requestInformation = GraphService.Application.Users[userId].Events[eventId].ToGetRequestInformation(
                requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select = [Constants.Subject, Constants.CancelledOccurrences];
                    requestConfiguration.Headers.Add(Constants.Prefer, Constants.OutlookTimezone);
                    requestConfiguration.Options =
                    [
                        GraphService.RetryHandlerOption($"GetCancelledOccurrencesBatch {nameof(userId)} {userId}",
                            maxRetry: 10)
                    ];
                });

                // AddBatchRequestStepAsync derives method+url from requestInformation.
                var stepId = await batch.AddBatchRequestStepAsync(requestInformation);
                stepIdToEventId[stepId] = eventId;
            }

            // 2) POST /$batch
            responses = await GraphService.Application.Batch.PostAsync(batch, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation is rethrown only when this call's token asked for it; any other
            // cancellation is treated as a failed batch.
            throw;
        }
        catch (Exception ex)
        {
            // If the batch POST itself failed, surface it for the whole chunk
            foreach (var eventId in chunkIds)
            {
                onError?.Invoke(eventId, ex);
                // Each id in the failed group gets an empty list, so callers still see an entry
                // for it.
                sink[eventId] = [];
            }

            // There are no responses to read, so the mapping step is skipped.
            return;
        }

        // 3) Map each sub-response back to its event id (stepId -> eventId recorded earlier)
        foreach (var kvp in stepIdToEventId)
        {
            var stepId = kvp.Key;
            var eventId = kvp.Value;
            try
            {
                Event? evt = null;

                // Each step is read and checked on its own, so one failed or unreadable
                // sub-response does not affect the other ids in the group.
                evt = await responses.GetResponseByIdAsync<Event>(stepId);

                // A null event or a null CancelledOccurrences value is stored as an empty list.
                sink[eventId] = evt?.CancelledOccurrences ?? [];
            }
            catch (Exception ex)
            {
                // A failure for one step, including during deserialization, is reported with its
                // own id and stored as an empty list, and the loop continues.
                onError?.Invoke(eventId, ex);
                sink[eventId] = [];
            }
        }
    }
}
