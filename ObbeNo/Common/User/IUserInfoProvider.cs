namespace ObbeNo.Common.User;

/// <summary>
/// Gives the user on whose behalf the current request runs, and the project and batch the
/// request names.
/// </summary>
public interface IUserInfoProvider
{
    /// <summary>
    /// The current user; a user with no id while none is set.
    /// </summary>
    UserInfo CurrentUser { get; }

    bool IsAuthenticated { get; }

    Guid ProjectId { get; set; }

    Guid ConfigurationId { get; set; }

    void SetCurrentUser(UserInfo userInfo);
}
