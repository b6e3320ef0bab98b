using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

/// <summary>
/// Service interface for advanced Microsoft Graph Calendar Events operations.
/// Provides methods to retrieve calendar events, event details, event instances and cancelled occurrences. Specifically for recurring events.
/// </summary>
public interface IEventsService
{
    /// <summary>
    /// Gets calendar events for a specific user and calendar with optional date filtering.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (object ID or user principal name)</param>
    /// <param name="calendarId">Microsoft Graph calendar ID</param>
    /// <param name="startDate">Optional start date for filtering events (inclusive)</param>
    /// <param name="endDate">Optional end date for filtering events (exclusive)</param>
    /// <param name="selectProperties">Optional list of specific properties to retrieve</param>
    /// <param name="cancellationToken">Cancellation token for operation timeout/cancellation</param>
    /// <returns>List of calendar events matching the criteria</returns>
    /// <exception cref="Microsoft.Graph.ODataError">Thrown when the Graph API returns an error (user/calendar not found, insufficient permissions, etc.)</exception>
    Task<List<Event>> GetCalendarEventsAsync(
        string userId,
        string calendarId,
        DateTime? startDate = null,
        DateTime? endDate = null,
        List<string>? selectProperties = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a specific calendar event by ID with all details including body content and time zone handling.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (object ID or user principal name)</param>
    /// <param name="calendarId">Microsoft Graph calendar ID</param>
    /// <param name="eventId">Event ID to retrieve</param>
    /// <param name="cancellationToken">Cancellation token for operation timeout/cancellation</param>
    /// <returns>Detailed calendar event with normalized time zone and body content</returns>
    /// <exception cref="Microsoft.Graph.ODataError">Thrown when the Graph API returns an error (event not found, insufficient permissions, etc.)</exception>
    Task<Event> GetEventAsync(
        string userId,
        string calendarId,
        string eventId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets event instances for a recurring event within a specified date range.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (object ID or user principal name)</param>
    /// <param name="calendarId">Microsoft Graph calendar ID</param>
    /// <param name="eventId">Recurring event master series ID</param>
    /// <param name="startDate">Start date for instance range</param>
    /// <param name="endDate">End date for instance range</param>
    /// <param name="cancellationToken">Cancellation token for operation timeout/cancellation</param>
    /// <returns>List of event instances within the specified date range</returns>
    /// <exception cref="Microsoft.Graph.ODataError">Thrown when the Graph API returns an error (event not found, insufficient permissions, etc.)</exception>
    Task<List<Event>> GetEventInstancesAsync(
        string userId,
        string calendarId,
        string eventId,
        DateTime? startDate = null,
        DateTime? endDate = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets cancelled occurrences for multiple recurring series using $batch + expansion with exception detection.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (object ID or user principal name)</param>
    /// <param name="seriesMasterIds">Series master IDs to analyze (up to 20 per batch)</param>
    /// <param name="onError">Optional per-series error delegate (invoked instead of throwing)</param>
    /// <param name="cancellationToken">Cancellation token for timeout/cancellation</param>
    /// <returns>Dictionary mapping series master ID to list of cancelled occurrence IDs</returns>
    /// <exception cref="Microsoft.Graph.ODataError">Thrown for non-404 errors when <paramref name="onError"/> is not provided</exception>
    Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<string>>> GetCancelledOccurrencesBatchAsync(
        string userId,
        System.Collections.Generic.IReadOnlyList<string> seriesMasterIds,
        System.Action<string, System.Exception>? onError = null,
        CancellationToken cancellationToken = default);
}
