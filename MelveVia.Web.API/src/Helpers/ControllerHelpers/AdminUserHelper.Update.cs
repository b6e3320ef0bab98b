/*
 * Updates an admin user through ASP.NET Core Identity's UserManager in three steps: profile, then
 * password, then role. Each step runs only when it is needed. The first failed IdentityResult is
 * returned at once, so later steps are skipped.
 */
using MelveVia.Web.API.DTO.Request;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    public partial class AdminUserHelper
    {
        /// <summary>
        /// Do update the information of the target user: the profile when it changed, the password
        /// when one is given (the user must then choose a new one, as after an insert), and the
        /// role when one is given.
        /// </summary>
        private async Task<IdentityResult> UpdateUserAsync(UserEntry user, AddUpdateAdminUserRequest request,
            bool isResetPasswordRequired,
            UserRole? userRole = null)
        {
            // Starts as Success, so a request with no profile change, no password and no role
            // returns success without any store call.
            IdentityResult result = IdentityResult.Success;
            if (this.HasUserInfoChanged(user, request))
            {
                // Null names are stored as empty strings. The request's username is also used as
                // the email.
                user.FirstName = request.FirstName ?? string.Empty;
                user.LastName = request.LastName ?? string.Empty;
                user.UserName = request.Username;
                user.Email = request.Username;
                user.PhoneNumber = request.Phone;
                user.Address = request.Address;
                result = await this._userManager.UpdateAsync(user);
                if (!result.Succeeded)
                {
                    this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                        result.Errors.Select(e => e.Description).ToList()));
                    return result;
                }
            }

            if (!string.IsNullOrEmpty(request.Password))
            {
                // A reset token is generated and used at once, so no old password is needed to set
                // a new one.
                var resetToken = await this._userManager.GeneratePasswordResetTokenAsync(user);
                result = await this._userManager.ResetPasswordAsync(user, resetToken, request.Password);
                if (!result.Succeeded)
                {
                    this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                        result.Errors.Select(e => e.Description).ToList()));
                    return result;
                }

                // The flag is stored as the negation of isResetPasswordRequired. It needs a second
                // UpdateAsync after the reset.
                user.PasswordResetRequired = !isResetPasswordRequired;
                result = await this._userManager.UpdateAsync(user);
                if (!result.Succeeded)
                {
                    return result;
                }
            }

            // The role is changed only when one is given; otherwise the result of the last step is
            // returned.
            return userRole.HasValue ? await this.UpdateUserRole(user, userRole.Value) : result;
        }
    }
}
