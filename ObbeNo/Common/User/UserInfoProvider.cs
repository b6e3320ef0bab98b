namespace ObbeNo.Common.User;

/// <summary>
/// The current user, project and batch of the request (or other asynchronous flow) that set them.
/// Registered as a singleton: the values live in async-local slots, so a request's values reach
/// everything it calls and no other request sees them.
/// </summary>
public class UserInfoProvider : IUserInfoProvider
{
    private static readonly AsyncLocal<UserInfo> s_CurrentUser = new();
    private static readonly AsyncLocal<Guid> s_ProjectId = new();
    private static readonly AsyncLocal<Guid> s_ConfigurationId = new();

    public UserInfo CurrentUser => s_CurrentUser.Value ?? new UserInfo();

    public bool IsAuthenticated => s_CurrentUser.Value != null;

    public Guid ProjectId
    {
        get => s_ProjectId.Value;
        set => s_ProjectId.Value = value;
    }

    public Guid ConfigurationId
    {
        get => s_ConfigurationId.Value;
        set => s_ConfigurationId.Value = value;
    }

    public void SetCurrentUser(UserInfo userInfo)
    {
        s_CurrentUser.Value = userInfo;
    }

    /// <summary>
    /// A run started outside a request (the desktop drivers): the batch is the one whose id is the
    /// configuration's application name; no user is set.
    /// </summary>
    public static void SetUserContext(string applicationName)
    {
        s_ConfigurationId.Value = Guid.TryParse(applicationName, out var configurationId) ? configurationId : Guid.Empty;
    }
}
