namespace ObbeNo.Common.Notification;

/// <summary>
/// Which notifications a user's list shows: those for the user, the user's customer or everyone,
/// not yet viewed, narrowed by the optional fields, newest first, one page of them.
/// </summary>
public class NotificationFilter
{
    public long? MinNotificationIdExclusive { get; set; }

    public Guid UserId { get; set; }

    public Guid? ProjectId { get; set; }

    public Guid? ConfigurationId { get; set; }

    public MetaType[]? MetaTypes { get; set; }

    public DateTime? DateFrom { get; set; }

    public DateTime? DateTo { get; set; }

    public int StartIndex { get; set; }

    public int? MaxCount { get; set; }
}
