namespace ObbeNo.Domain.Models.EmailNotifications;

/// <summary>
/// A place holder that an e-mail template of a type may use, with its localized description.
/// </summary>
public class EmailNotificationParameter
{
    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}
