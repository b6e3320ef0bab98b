/*
 * Looks up a user's Graph id from an email address, then loads that user's editable calendars into
 * a shared dictionary keyed by calendar id. Init sets MsGraphUserId, so that property stays null
 * until Init succeeds. GetCalendars can also be called directly with a Graph user id. A repeated
 * load adds only ids that are not already present and leaves existing entries unchanged.
 */
using System;
using System.Collections.Concurrent;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    public class MsGraphCalendarHelper
    {
        private readonly IGraphService _graphService;
        private readonly Configuration _configuration;
        private string _msGraphUserId;

        public MsGraphCalendarHelper(IGraphService graphService, Configuration configuration)
        {
            ThrowIf.Argument.IsNull(graphService, GraphErrorMessages.ErrNotConnected);
            _graphService = graphService;
            _configuration = configuration;
        }

        public ConcurrentDictionary<string, Calendar> Calendars { get; } = new ConcurrentDictionary<string, Calendar>();

        public void GetCalendars(string userId)
        {
            // Fetch All Calendars
            var calendars = TaskHelper.ExecuteSyncTask(() => _graphService.Calendar.GetCalendarsAsync(userId));

            // A null or empty result leaves Calendars unchanged.
            if (calendars == null || calendars.Count == 0)
            {
                return;
            }

            // Only a CanEdit of false is skipped; a null CanEdit counts as editable and is kept.
            foreach (var calendar in calendars)
            {
                // Certain default calendar such as "Adress List" is not editable and it has no value to migrate. Skip it and dont return it.
                if (calendar.CanEdit == false)
                {
                    continue;
                }
                // TryAdd keeps the first calendar stored under an id, and a later one with the
                // same id is ignored.
                _ = Calendars.TryAdd(key: calendar.Id, calendar);
            }
        }

        public void Init(string userEmail)
        {
            // Convert UserEmail From ExportFormat to OutlookFormat
            if (!StringUtil.IsValidEmail(userEmail))
            {
                // Input that is not shaped like an email is converted with the configured export
                // domain before the user lookup.
                userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(userEmail, _configuration.ExportDomain);
            }

            _msGraphUserId = _graphService.Users.GetUser(userEmail)?.Id;

            // A missing user or a user with no Id stops Init with an exception, so calendars are
            // not fetched.
            if (string.IsNullOrEmpty(_msGraphUserId))
            {
                throw new InvalidOperationException(GraphErrorMessages.ErrEntityIsNull + userEmail + GraphErrorMessages.ErrCategoryMessage);
            }

            GetCalendars(_msGraphUserId);
        }

        public string MsGraphUserId => _msGraphUserId;
    }
}
