/*
 * Serves the signed-in user's own profile: reading it, editing its fields, changing the password
 * and scoring a candidate password. Each account operation looks the user up by the ID held in the
 * current user info provider, throws NotFoundException when no record exists, and writes through
 * the Identity UserManager. Errors are always logged; NotFoundException (and ConflictException for
 * password changes) is rethrown unchanged, and anything else becomes a BadRequestException with
 * only the contact-administrator message.
 */
namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    using System;
    using System.Threading.Tasks;

    using MelveVia.Migrate.Common;
    using MelveVia.Web.API.DTO.Request;
    using MelveVia.Web.API.DTO.Response;
    using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
    using MelveVia.Web.API.Helpers.ExceptionTypes;

    using Microsoft.AspNetCore.Identity;
    using Microsoft.Extensions.Logging;

    using ObbeNo.Common.User;
    using ObbeNo.Common.Utils;
    using ObbeNo.DataAccess.Models;
    using ObbeNo.DataAccess.Repositories.Interfaces;

    public class UserProfileHelper : IUserProfileHelper
    {
        private readonly ILogger<UserProfileHelper> logger;
        private readonly IUserRepository userRepo;
        private readonly IUserInfoProvider userInfoProvider;
        private readonly UserManager<UserEntry> userManager;

        public UserProfileHelper(ILogger<UserProfileHelper> logger, IUserRepository userRepo, IUserInfoProvider userInfoProvider, UserManager<UserEntry> userManager)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.userRepo = userRepo ?? throw new ArgumentNullException(nameof(userRepo));
            this.userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        }

        public UserProfileResponse GetProfile()
        {
            try
            {
                // The ID comes from the ambient current-user context, not from a parameter, so
                // this returns the caller's own profile.
                UserEntry? user = this.userRepo.GetUser(this.userInfoProvider.CurrentUser.UserContext.UserId);
                if (user == null)
                {
                    throw new NotFoundException(GetUserNotFoundMessage(this.userInfoProvider.CurrentUser.UserContext.UserId));
                }

                return this.MapToResponse(user);
            }
            catch (NotFoundException ex)
            {
                // Rethrown as-is so the not-found status and message survive; without this clause
                // the general catch below would turn it into a bad request.
                this.logger.LogError(ex, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, ex.Message);
                throw new BadRequestException(ErrorMessages.ContactSystemAdministrator);
            }
        }

        public async Task<bool> UpdateProfile(UserProfileRequest request)
        {
            // The null check sits outside the try block, so whatever it raises is not caught by
            // the handlers below.
            ThrowIf.Argument.IsNull(request, ErrorMessages.ArgumentCannotBeNull);

            try
            {
                UserEntry? user = this.userRepo.GetUser(this.userInfoProvider.CurrentUser.UserContext.UserId);
                if (user == null)
                {
                    throw new NotFoundException(GetUserNotFoundMessage(this.userInfoProvider.CurrentUser.UserContext.UserId));
                }

                user.Address = request.Address;
                // Missing names are stored as empty strings, while Address, Login and Phone are
                // copied as given, null included.
                user.FirstName = request.FirstName ?? string.Empty;
                user.LastName = request.LastName ?? string.Empty;
                user.UserName = request.Login;
                user.PhoneNumber = request.Phone;

                // A failed update is thrown as BadRequestException, which the general catch below
                // logs and replaces with an equivalent one.
                IdentityResult updateResult = await this.userManager.UpdateAsync(user);
                if (!updateResult.Succeeded)
                {
                    throw new BadRequestException(ErrorMessages.ContactSystemAdministrator);
                }

                // The cached user info is refreshed only after the store update succeeds, so a
                // failed save leaves the displayed name unchanged.
                UserInfo currentUserInfo = this.userInfoProvider.CurrentUser;
                // Example: FirstName "Ann" with a null LastName gives "Ann", then the WhiteSpace
                // separator, then an empty string.
                currentUserInfo.UserName = user.FirstName + ErrorMessages.WhiteSpace + user.LastName;
                this.userInfoProvider.SetCurrentUser(currentUserInfo);

                return true;
            }
            catch (NotFoundException ex)
            {
                this.logger.LogError(ex, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, ex.Message);
                throw new BadRequestException(ErrorMessages.ContactSystemAdministrator);
            }
        }

        public async Task ChangePassword(ChangePasswordRequest request)
        {
            ThrowIf.Argument.IsNull(request, ErrorMessages.ArgumentCannotBeNull);

            try
            {
                UserEntry? user = this.userRepo.GetUser(this.userInfoProvider.CurrentUser.UserContext.UserId);
                if (user == null)
                {
                    throw new NotFoundException(GetUserNotFoundMessage(this.userInfoProvider.CurrentUser.UserContext.UserId));
                }

                // Identity checks the current password and the password rules here; failures come
                // back in the result rather than as exceptions.
                IdentityResult result = await this.userManager.ChangePasswordAsync(user, request.CurrentPassword, request.NewPassword);

                if (result.Succeeded)
                {
                    // A successful change clears the forced-reset flag that GetProfile reports as
                    // PasswordResetRequired.
                    user.PasswordResetRequired = false;
                    await this.userManager.UpdateAsync(user);
                }
                else
                {
                    // Each Identity error description goes on its own line, so a wrong current
                    // password plus a too-short new one yields a two-line conflict message.
                    System.Text.StringBuilder errors = new System.Text.StringBuilder();

                    foreach (IdentityError error in result.Errors)
                    {
                        _ = errors.AppendLine(error.Description);
                    }

                    throw new ConflictException(errors.ToString());
                }
            }
            catch (NotFoundException ex)
            {
                this.logger.LogError(ex, ex.Message);
                throw;
            }
            catch (ConflictException ex)
            {
                // Rethrown unchanged so the caller gets the Identity error text instead of the
                // generic bad-request message.
                this.logger.LogError(ex, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, ex.Message);
                throw new BadRequestException(ErrorMessages.ContactSystemAdministrator);
            }
        }

        /// <summary>
        /// Returns the PasswordScore's underlying integer; any exception from PasswordChecker is
        /// logged and replaced by the generic bad request.
        /// </summary>
        public int CheckPasswordStrength(string pwd)
        {
            try
            {
                PasswordScore score = PasswordChecker.CheckStrength(pwd);
                return (int)score;
            }
            catch(Exception ex)
            {
                this.logger.LogError(ex, ex.Message);
                throw new BadRequestException(ErrorMessages.ContactSystemAdministrator);
            }
        }

        private static string GetUserNotFoundMessage(Guid userId) => $"{ErrorMessages.UserWithId} {userId} {ErrorMessages.WasNotFound}";

        /// <summary>
        /// Copies only profile fields; no password or security data from the entry is included.
        /// </summary>
        private UserProfileResponse MapToResponse(UserEntry user)
        {
            return new UserProfileResponse
            {
                FirstName = user.FirstName,
                LastName = user.LastName,
                Login = user.UserName,
                Phone = user.PhoneNumber,
                Address = user.Address,
                PasswordResetRequired = user.PasswordResetRequired
            };
        }
    }
}
