using Microsoft.Graph.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

/// <summary>
/// Service interface for Microsoft Graph Calendar operations.
/// Provides methods to retrieve user calendars, calendar metadata, and calendar properties.
/// </summary>
public interface ICalendarService
{
    /// <summary>
    /// Gets all calendars for a specific user, including calendar metadata and ownership information.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (object ID or user principal name)</param>
    /// <param name="cancellationToken">Cancellation token for operation timeout/cancellation</param>
    /// <returns>List of calendars belonging to the user</returns>
    /// <exception cref="Microsoft.Graph.ODataError">Thrown when the Graph API returns an error (user not found, insufficient permissions, etc.)</exception>
    Task<List<Calendar>> GetCalendarsAsync(string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a specific calendar by ID with full metadata and settings.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (object ID or user principal name)</param>
    /// <param name="calendarId">Calendar ID to retrieve</param>
    /// <param name="cancellationToken">Cancellation token for operation timeout/cancellation</param>
    /// <returns>Calendar metadata including settings and ownership information</returns>
    /// <exception cref="Microsoft.Graph.ODataError">Thrown when the Graph API returns an error (calendar not found, insufficient permissions, etc.)</exception>
    Task<Calendar> GetCalendarAsync(string userId, string calendarId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all calendar permissions for a specific calendar, including permission levels and grantee information.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (object ID or user principal name)</param>
    /// <param name="calendarId">Calendar ID to retrieve permissions for</param>
    /// <param name="cancellationToken">Cancellation token for operation timeout/cancellation</param>
    /// <returns>List of calendar permissions for the specified calendar</returns>
    /// <exception cref="Microsoft.Graph.ODataError">Thrown when the Graph API returns an error (calendar not found, insufficient permissions, etc.)</exception>
    Task<List<CalendarPermission>> GetCalendarPermissionsAsync(string userId, string calendarId, CancellationToken cancellationToken = default);
}
