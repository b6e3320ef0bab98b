/*
 * Returns notifications with total and failed-user counts and the current user's id. The list
 * starts empty.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetNotificationsResponse
    {
        public List<NotificationDto> Notifications { get; set; } = new();

        public long TotalFailedUsersCount { get; set; }

        public long TotalNotificationsCount { get; set; }

        public Guid CurrentUserId { get; set; }
    }
}
