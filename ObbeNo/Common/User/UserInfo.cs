namespace ObbeNo.Common.User;

/// <summary>
/// The user of the current request.
/// </summary>
public class UserInfo
{
    public Guid UserId { get; set; }

    public Guid CustomerId { get; set; }
}
