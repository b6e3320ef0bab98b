namespace ObbeNo.Common.User;

/// <summary>
/// Gives the user on whose behalf the current request runs.
/// </summary>
public interface IUserInfoProvider
{
    UserInfo CurrentUser { get; }
}
