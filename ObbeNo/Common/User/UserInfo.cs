using MelveVia.Grpc.Common.Models;

namespace ObbeNo.Common.User;

/// <summary>
/// The user of the current request: the login, the user's context (user, customer, session,
/// client) and role.
/// </summary>
public class UserInfo
{
    public UserInfo()
        : this(string.Empty, new UserContext())
    {
    }

    public UserInfo(string login, UserContext userContext)
    {
        Login = login;
        UserContext = userContext ?? new UserContext();
    }

    public string Login { get; set; }

    /// <summary>
    /// The user's first and last name.
    /// </summary>
    public string UserName { get; set; }

    public UserContext UserContext { get; set; }

    public Guid UserId
    {
        get => UserContext.UserId;
        set => UserContext.UserId = value;
    }

    public Guid CustomerId
    {
        get => UserContext.CustomerId;
        set => UserContext.CustomerId = value;
    }

    public Guid? RoleId { get; set; }

    public UserRole? UserRole { get; set; }

    public bool PasswordResetRequired { get; set; }

    public ConfigurationInfo ConfigurationInfo { get; set; } = new();
}
