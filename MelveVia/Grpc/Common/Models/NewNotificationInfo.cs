/*
 * Carries a notification level with optional customer and user ids; the parameterless constructor
 * leaves both ids null and Level at the enum's default value.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class NewNotificationInfo
    {
        public NewNotificationInfo()
        {
        }

        public NewNotificationInfo(NotificationLevel level, Guid? customerId, Guid? userId)
        {
            Level = level;
            CustomerId = customerId;
            UserId = userId;
        }

        public NotificationLevel Level { get; set; }

        public Guid? CustomerId { get; set; }

        public Guid? UserId { get; set; }
    }
}
