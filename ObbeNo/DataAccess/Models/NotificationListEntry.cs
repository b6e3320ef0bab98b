namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A notification with the user name of the user it is for.
/// </summary>
public class NotificationListEntry : NotificationEntry
{
    public string? UserName { get; set; }
}
