/*
 * Turns a notifications request into a NotificationFilter, maps notifications plus a total count
 * into a response, and builds the filter option data.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using ObbeNo.Common.Notification;
using ObbeNo.Domain.Models.Notification;
using System.Collections.Generic;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface INotificationsHelper
{
    NotificationFilter BuildFilter(GetNotificationsRequest request);

    GetNotificationsResponse MapToResponse(List<INotification> notifications, long totalCount);
    GetFilterDataResponse BuildFilterDataResponse();
}
