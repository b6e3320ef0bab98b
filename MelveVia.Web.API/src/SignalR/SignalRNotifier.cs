/*
 * Pushes a notification signal over SignalR to the connections whose user matches the
 * notification's level. Global reaches every connection, Organization reaches connections of the
 * same customer, and Personal reaches only the user's own. The send is not awaited, and a
 * continuation logs any failure.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Web.API.SignalR;
using Microsoft.AspNetCore.SignalR;
using ObbeNo.Common.Notification;
using ObbeNo.Common.SignalR;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.SignalR;

public class SignalRNotifier : INotifier
{
    private readonly ILogger<SignalRNotifier> _logger;
    private readonly IHubContext<MainHub> _hub;

    public SignalRNotifier(IHubContext<MainHub> hub, ILogger<SignalRNotifier> logger)
    {
        _hub = hub ?? throw new ArgumentNullException(e.sp(1650957420));
        _logger = logger ?? throw new ArgumentNullException(e.sp(1650957433));
    }

    public void Notify(NewNotificationInfo notification)
    {
        Argument.IsNull(notification, e.sp(1650957378));

        // Reads the hub's static connection registry, so the filter covers the connections held in
        // this process.
        var connectionIds = MainHub.Connections.FilterConnections(delegate(UserInfo e)
        {
            if (notification.Level == NotificationLevel.Global)
            {
                return true;
            }

            if (notification.Level == NotificationLevel.Organization && e.CustomerId == notification.CustomerId)
            {
                return true;
            }

            return notification.Level == NotificationLevel.Personal && e.UserId == notification.UserId;
        });

        // Sends only a method name with no payload. Notify returns before delivery, so send errors
        // never reach the caller.
        _hub.Clients.Clients(connectionIds).SendAsync(e.sp(1650957399)).ContinueWith(delegate(Task task)
        {
            if (task.IsFaulted)
            {
                _logger.LogError(e.sp(1650957360), task.Exception);
            }
        });
    }
}
