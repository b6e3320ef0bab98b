/*
 * Carries the user name and the current and new passwords for a password reset. Each backing field
 * starts as an empty string, so an unset value reads as empty rather than null.
 */
namespace MelveVia.Web.API.DTO.Request;

public class ResetPasswordRequest
{
    private string userName = string.Empty;
    private string newPassword = string.Empty;
    private string currentPassword = string.Empty;

    public string UserName
    {
        get => userName;
        set => userName = value;
    }

    public string NewPassword
    {
        get => newPassword;
        set => newPassword = value;
    }

    public string CurrentPassword
    {
        get => currentPassword;
        set => currentPassword = value;
    }
}
