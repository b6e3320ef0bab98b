/*
 * Declares reading and updating a user profile, changing a password, and scoring how strong a
 * password is.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IUserProfileHelper
{
    UserProfileResponse GetProfile();

    Task<bool> UpdateProfile(UserProfileRequest request);
    
    Task ChangePassword(ChangePasswordRequest request);

    /// <summary>
    /// The strength comes back as an int score.
    /// </summary>
    int CheckPasswordStrength(string pwd);
}
