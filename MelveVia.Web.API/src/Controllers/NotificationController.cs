/*
 * Serves the current user's notifications: filter choices, the polling interval, a filtered page
 * of notifications, and marking notifications as viewed. Reads go through the notifications helper
 * to build filters and responses, while the notification manager fetches data and records views.
 * Every action follows the same pattern: on any exception it writes an audit error with an
 * action-specific message and rethrows, so the caller still sees the failure. Settings come from
 * IOptions<NotificationConfiguration> and are read on each call rather than copied at
 * construction.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Notification;
using ObbeNo.Localization;

using System;
using System.Linq;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Only class-level [Authorize] guards these actions, since none carries the authorization or
    /// audit filters used on the other controllers, and errors are audited by hand in each catch.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class NotificationController : ControllerBase
    {
        private readonly INotificationPublisher _notificationPublisher;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly INotificationManager _notificationManager;
        private readonly IAuditManager _auditManager;
        private readonly IOptions<NotificationConfiguration> _notificationConfiguration;
        private readonly INotificationsHelper _notificationsHelper;

        /// <summary>
        /// All six dependencies are required, and a null for any of them throws
        /// ArgumentNullException before an action can run.
        /// </summary>
        public NotificationController
        (
            INotificationPublisher notificationPublisher,
            IUserInfoProvider userInfoProvider,
            INotificationManager notificationManager,
            IAuditManager auditManager,
            IOptions<NotificationConfiguration> notificationConfiguration,
            INotificationsHelper notificationsHelper
        )
        {
            _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(notificationPublisher));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(userInfoProvider));
            _notificationManager = notificationManager ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(notificationManager));
            _auditManager = auditManager ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(auditManager));
            _notificationConfiguration = notificationConfiguration ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(notificationConfiguration));
            _notificationsHelper = notificationsHelper ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(notificationsHelper));
        }

        [HttpGet("filter-data")]
        [EndpointSummary("Retrieve data used in notification filter.")]
        [EndpointDescription("Returns the projects, configurations, and earliest notification date for the current user's customer. Used by the UI to populate filter dropdowns when filtering notifications.")]

        [ProducesResponseType(typeof(GetFilterDataResponse), 200)]
        public ActionResult<GetFilterDataResponse> GetFilterData()
        {
            try
            {
                return _notificationsHelper.BuildFilterDataResponse();
            }
            catch (Exception ex)
            {
                _auditManager.AuditError(Resources.Audit_Getting_Notification_Filter_Data_Error, ex);
                // A bare throw keeps the original exception and stack trace after the audit entry
                // is written.
                throw;
            }
        }

        [HttpGet("polling-interval")]
        [EndpointSummary("Get notification polling interval in minutes.")]
        [EndpointDescription("Returns the configured interval (in minutes) at which the UI should poll for new notifications.")]

        [ProducesResponseType(typeof(GetPollingIntervalResponse), 200)]
        public ActionResult<int> GetPollingInterval()
        {
            try
            {
                // The value is passed through untouched with no range check, so a zero or negative
                // setting reaches the client as is.
                var pollingInterval = _notificationConfiguration.Value.NotificationsIntervalPeriod;

                return Ok(new GetPollingIntervalResponse() { PollingInterval = pollingInterval});
            }
            catch (Exception ex)
            {
                _auditManager.AuditError(Resources.Audit_Getting_Polling_Inteval_Error, ex);
                throw;
            }
        }

        [HttpGet()]
        [EndpointSummary("Retrieve notifications")]
        [EndpointDescription("Retrieves notifications for the current user. Supports filtering by project, configuration, notification type, date range, and pagination.")]

        [ProducesResponseType(typeof(GetNotificationsResponse), 200)]
        public ActionResult<GetNotificationsResponse> GetNotifications(GetNotificationsRequest request)
        {
            try
            {
                var filter = _notificationsHelper.BuildFilter(request);
                // ToList runs the query once, so the mapping below works on a fixed list.
                var notificationsCollection = _notificationManager.GetNotifications(filter).ToList();
                // The total is counted from UserId alone and ignores the project, configuration,
                // type and date criteria in the filter, so a page of 10 filtered results can come
                // with a total of, say, 250, which is the user's full count.
                var totalCount = _notificationManager.GetNotificationsTotalCount(filter.UserId);

                var response = _notificationsHelper.MapToResponse(notificationsCollection, totalCount);

                return Ok(response);
            }
            catch (Exception ex)
            {
                _auditManager.AuditError(Resources.Audit_Getting_Notifications_Error, ex);
                throw;
            }
        }

        [HttpPost("set-as-viewed")]
        [EndpointSummary("Mark notifications as viewed")]
        [EndpointDescription("Marks the specified notifications as viewed for the currently authenticated user.")]

        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        public IActionResult SetAsViewed(SetAsViewedRequest request)
        {
            try
            {
                // The user id comes from the authenticated user, not from the request, so the body
                // supplies only which notification ids to mark.
                _notificationManager.SetNotificationsAsViewed(_userInfoProvider.CurrentUser.UserId, request.NotificationIds);

                return Ok();
            }
            catch (Exception ex)
            {
                _auditManager.AuditError(Resources.Audit_Set_Notification_As_Viewed_Error, ex);
                throw;
            }
        }
    }
}
