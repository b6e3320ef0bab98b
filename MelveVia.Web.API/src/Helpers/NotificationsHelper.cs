/*
 * Builds a notification query filter for the current user from a request and turns the
 * notifications that come back into a response whose items are localized and ordered newest first,
 * along with a sum of admin flooder counts. It also assembles the choices a client can filter by:
 * the customer's projects and configurations, each sorted, plus the earliest notification date.
 * Each public method reads the current user from the user info provider when it is called. The
 * class holds no state of its own besides the injected dependencies.
 */
namespace MelveVia.Web.API.Helpers
{
    using Migrate.Common;
    using MelveVia.Web.API.DTO.Response;
    using Web.API.Helpers.ControllerHelpers.HelperInterfaces;
    using Microsoft.Extensions.Logging;
    using ObbeNo.Common.Notification;
    using ObbeNo.Common.User;
    using ObbeNo.DataAccess.Repositories.Interfaces;
    using ObbeNo.Domain.Interfaces;
    using ObbeNo.Domain.Models.Notification;
    using ObbeNo.Localization;
    using System.Collections.Generic;
    using System.Linq;
    using MelveVia.Web.API.DTO;

    using MelveVia.Web.API.DTO.Request;

    public class NotificationsHelper : INotificationsHelper
    {
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly ILogger _logger;
        private readonly ILocalizationProvider _localizationProvider;
        private readonly IProjectRepository _projectRepository;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly INotificationManager _notificationManager;

        /// <summary>
        /// Every dependency is required; a null argument stops construction with an
        /// ArgumentNullException naming that parameter.
        /// </summary>
        public NotificationsHelper(
            IUserInfoProvider userInfoProvider,
            ILogger<NotificationsHelper> logger,
            ILocalizationProvider localizationProvider,
            IProjectRepository projectRepository,
            IConfigurationRepository configurationRepository,
            INotificationManager notificationManager)
        {
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
        }

        /// <summary>
        /// UserId comes from the current user, not from the request; every other criterion is
        /// copied from the request as given.
        /// </summary>
        public NotificationFilter BuildFilter(GetNotificationsRequest request)
        {
            ThrowIf.Argument.IsNull(request);

            var filter = new NotificationFilter
            {
                MinNotificationIdExclusive = request.MinNotificationIdExclusive,
                UserId = _userInfoProvider.CurrentUser.UserId,
                ProjectId = request.ProjectId,
                ConfigurationId = request.ConfigurationId,
                MetaTypes = request.Types,
                StartIndex = request.StartIndex,
                MaxCount = request.MaxCount,
            };

            // From and To are optional, and each is converted to UTC only when present, so a
            // missing bound leaves the filter's date field at its default.
            if (request.From.HasValue)
            {
                filter.DateFrom = request.From.Value.ToUniversalTime();
            }

            if (request.To.HasValue)
            {
                filter.DateTo = request.To.Value.ToUniversalTime();
            }

            return filter;
        }

        /// <summary>
        /// totalCount is passed through unchanged and is separate from the number of items in the
        /// list, which may be only one page.
        /// </summary>
        public GetNotificationsResponse MapToResponse(List<INotification> notifications, long totalCount)
        {
            ThrowIf.Argument.IsNull(notifications);
            var response = new GetNotificationsResponse();

            // Only admin flooder notifications add to this sum: two of them with Count 3 and 5
            // give 8, and with none the sum is 0.
            response.TotalFailedUsersCount = notifications
                .Where(n => n.MetaType == ObbeNo.Common.Notification.MetaType.AdminFlooderNotification)
                .Sum(n => n.Count);

            response.CurrentUserId = _userInfoProvider.CurrentUser.UserId;
            // This flag feeds only the debug log line below.
            var containsUserFlooderNotifications = notifications.Any(n => n.MetaType == ObbeNo.Common.Notification.MetaType.UserFlooderNotification);

            _logger.LogDebug("Fetched {NotificationsCount} notifications, ContainsUserFlooderNotifications: {ContainsUserFlooderNotifications}", notifications.Count, containsUserFlooderNotifications);

            // The final OrderByDescending sets the order, with the highest Id first. Because LINQ
            // ordering is stable, the earlier grouping by configuration only affects items that
            // share an Id. For example, ids 5 (config A), 7 (config B) and 6 (config A) come out
            // as 7, 6, 5.
            response.Notifications =
                    notifications
                    .GroupBy(n => n.ConfigurationId)
                    .OrderBy(gr => gr.Min(n => n.Id))
                    .SelectMany(gr => gr.OrderBy(n => n.Id))
                    .Select(MapToResponse)
                    .OrderByDescending(notification => notification.Id)
                    .ToList();

            response.TotalNotificationsCount = totalCount;

            _logger.LogDebug("Mapped {Count} notifications to response", response.Notifications.Count);

            return response;
        }

        /// <summary>
        /// Projects and configurations are scoped by the current user's customer, but the minimum
        /// date is looked up per user. When the lookup returns null, today's local date at midnight
        /// is used.
        /// </summary>
        public GetFilterDataResponse BuildFilterDataResponse()
        {
            var filterDataResponse = new GetFilterDataResponse();

            UserInfo user = _userInfoProvider.CurrentUser;
            var availableProjects = _projectRepository.GetProjectsByCustomerId(user.CustomerId);
            // Projects are sorted by Domain and configurations by Name, both ascending with the
            // default string comparer.
            filterDataResponse.Projects = availableProjects.Select(p => new ProjectDto
            {
                Id = p.Id,
                Domain = p.Domain
            }).OrderBy(p => p.Domain).ToList();
            var availableConfigurations = _configurationRepository.GetConfigurationsByCustomer(user.CustomerId);
            filterDataResponse.Configurations = availableConfigurations.Select(ac => new GetFilterDataResponse.ConfigInfo { Id = ac.Id, Name = ac.Name, ProjectId = ac.ProjectId }).OrderBy(c => c.Name).ToList();
            filterDataResponse.MinDate = _notificationManager.GetNotificationMinDate(user.UserId) ?? DateTime.Today;

            return filterDataResponse;
        }

        /// <summary>
        /// Per-item mapper used by the list overload. Message and title go through the localization
        /// provider. The date is shifted to the server's local time zone and formatted with the "g"
        /// pattern (short date plus short time) in the current culture.
        /// </summary>
        private NotificationDto MapToResponse(INotification notification)
        {
            var responseData = new NotificationDto
            {
                Id = notification.Id,
                Message = notification.Message.LocalizeNotificationMessage(_localizationProvider),
                Title = notification.Title.Localize(_localizationProvider),
                Type = notification.Type,
                Date = notification.Date.ToLocalTime().ToString("g"),
                UserId = notification.UserId,
                User = notification.UserName,
                IsPinned = notification.IsPinned,
                IsDismissible = notification.IsDismissible,
                ConfigurationId = notification.ConfigurationId,
                MetaType = notification.MetaType,
            };

            return responseData;
        }
    }
}
