/*
 * Provides admin operations on user accounts: listing the users the caller may see, reading one
 * user's details, creating and updating accounts, and locking or unlocking them. Public methods
 * validate the request, load users through the user repository, and make identity changes through
 * ASP.NET Core Identity's UserManager, with RoleManager used to resolve the caller's role. The
 * signed-in user from IUserInfoProvider decides which users are listed, supplies the customer id
 * for new accounts, and cannot update or lock their own account. Failures are logged.
 * InvalidOperationException and ConflictException are rethrown unchanged where a method catches
 * them, and any other exception becomes a BadRequestException.
 */
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Utils;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// Admin-side management of the user list.
    /// </summary>
    public partial class AdminUserHelper: IAdminUserHelper
    {
        private readonly ILogger<AdminUserHelper> _logger;
        /// <summary>
        /// Gives the current signed-in user, read on every call. It sets the listing scope,
        /// supplies the customer id for new accounts and blocks self-edits.
        /// </summary>
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly RoleManager<IdentityRole<Guid>> _roleManager;
        private readonly IUserRepository _userRepo;
        private readonly UserManager<UserEntry> _userManager;
        /// <summary>
        /// Used only after a lock has been stored, to end the locked user's active refresh tokens.
        /// </summary>
        private readonly IRefreshTokenRevocationService _refreshTokenRevocationService;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException with a
        /// message from Base64EncodeHelper.MmH.
        /// </summary>
        public AdminUserHelper(ILogger<AdminUserHelper> logger, IUserInfoProvider userInfoProvider,
            RoleManager<IdentityRole<Guid>> roleManager, IUserRepository userRepo, UserManager<UserEntry> userManager,
            IRefreshTokenRevocationService refreshTokenRevocationService)
        {
            _logger = logger ?? throw new ArgumentNullException(Base64EncodeHelper.MmH(1650918202));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(Base64EncodeHelper.MmH(1650918151));
            _roleManager = roleManager ?? throw new ArgumentNullException(Base64EncodeHelper.MmH(1650918160));
            _userRepo = userRepo ?? throw new ArgumentNullException(Base64EncodeHelper.MmH(1650918173));
            _userManager = userManager ?? throw new ArgumentNullException(Base64EncodeHelper.MmH(1650918246));
            _refreshTokenRevocationService = refreshTokenRevocationService ??
                                             throw new ArgumentNullException(Base64EncodeHelper.MmH(1650918259));
        }

        /// <summary>
        /// Any failure while building the list becomes a BadRequestException, so callers never see
        /// the underlying exception type. This includes a repository error or a role name that does
        /// not parse.
        /// </summary>
        public async Task<AdminUsersDataTableResponse> GetUsers()
        {
            try
            {
                var users = await this.GetUsersAsync();
                return new AdminUsersDataTableResponse { Items = users };
            }
            catch (Exception e)
            {
                this._logger.LogError(e, e.Message);
                throw new BadRequestException(Base64EncodeHelper.MmH(1650921554));
            }
        }

        public async Task<bool> UpdateUser(AddUpdateAdminUserRequest request, bool isFlamingoSharedUser,
            UserRole? userRole = null)
        {
            // These guards run outside the try block, so whatever they throw reaches the caller
            // without passing through the handlers below.
            ThrowIf.Argument.IsNull(request, Base64EncodeHelper.MmH(1650940280));
            ThrowIf.Argument.IsEmpty(request.Id, Base64EncodeHelper.MmH(1650941805));
            try
            {
                // An Id that is not a GUID is rejected here, before any repository lookup.
                if (!Guid.TryParse(request.Id, out var id))
                {
                    throw new BadRequestException(string.Concat(
                        Base64EncodeHelper.MmH(1650918383), request.Id,
                        Base64EncodeHelper.MmH(1650925029)));
                }

                request.Username = request.Username?.Trim().ToLower();
                var user = this._userRepo.GetUser(id);
                if (user == null)
                {
                    throw new InvalidOperationException(string.Concat(
                        Base64EncodeHelper.MmH(1650918351), id, Base64EncodeHelper.MmH(1650918178)));
                }

                // An admin cannot change their own account through this method.
                if (user.Id == this._userInfoProvider.CurrentUser.UserId)
                {
                    throw new InvalidOperationException(Base64EncodeHelper.MmH(1650920851));
                }

                // A match is a conflict only when it is another account. Resubmitting the user's
                // own current username finds that same user and passes. A null username is looked
                // up as an empty string.
                var existingUser = this._userRepo.GetUserByUsername(request.Username ?? string.Empty);
                if (existingUser != null)
                {
                    // If the username belongs to a different user, it's a conflict
                    if (existingUser.Id != user.Id)
                    {
                        throw new ConflictException(string.Concat(
                            Base64EncodeHelper.MmH(1650920605), request.Username,
                            Base64EncodeHelper.MmH(1650920690)));
                    }
                }

                // Only the Succeeded flag of the identity result is returned. Identity error
                // details do not reach the caller.
                var updateResult = await this.UpdateUserAsync(user, request, isFlamingoSharedUser, userRole);
                return updateResult.Succeeded;
            }
            catch (InvalidOperationException e)
            {
                this._logger.LogError(e, e.Message);
                throw;
            }
            catch (ConflictException e)
            {
                this._logger.LogError(e, e.Message);
                throw;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, e.Message);
                throw new BadRequestException(Base64EncodeHelper.MmH(1650921554));
            }
        }

        public async Task<bool> InsertUser(AddUpdateAdminUserRequest request, bool isFlamingoSharedUser,
            UserRole? userRole = null)
        {
            ThrowIf.Argument.IsNull(request, Base64EncodeHelper.MmH(1650940280));
            try
            {
                request.Username = request.Username?.Trim().ToLower();
                // A null or empty username skips the uniqueness check, leaving validation of the
                // name to user creation.
                if (!string.IsNullOrEmpty(request.Username) && this._userRepo.GetUserByUsername(request.Username) != null)
                {
                    throw new ConflictException(string.Concat(
                        Base64EncodeHelper.MmH(1650920605), request.Username,
                        Base64EncodeHelper.MmH(1650920690)));
                }

                // The flag arrives in InsertUserAsync as isResetPasswordRequired, where it picks
                // the default role and the password passed to CreateAsync.
                var result = await this.InsertUserAsync(request, isFlamingoSharedUser, userRole);
                return result.Succeeded;
            }
            catch (ConflictException e)
            {
                this._logger.LogError(e, e.Message);
                throw;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, e.Message);
                throw new BadRequestException(Base64EncodeHelper.MmH(1650921554));
            }
        }

        public async Task<bool> ChangeStateUser(UserLockUnlockRequest request, bool isFlamingoSharedUser = false)
        {
            ThrowIf.Argument.IsNull(request, Base64EncodeHelper.MmH(1650940280));
            try
            {
                // Guid.Parse throws on a malformed or null UserId. The general catch below turns
                // that into a BadRequestException.
                var user = this._userRepo.GetUser(Guid.Parse(request.UserId));
                if (user == null)
                {
                    throw new InvalidOperationException(Base64EncodeHelper.MmH(1650920873) + request.UserId +
                                                         Base64EncodeHelper.MmH(1650920892));
                }

                if (user.Id == this._userInfoProvider.CurrentUser.UserId)
                {
                    throw new InvalidOperationException(Base64EncodeHelper.MmH(1650920851));
                }

                var roles = await this._userManager.GetRolesAsync(user);
                // Accounts holding the Admin role can be neither locked nor unlocked here.
                if (roles.Any(r => r == UserRole.Admin.ToString()))
                {
                    throw new InvalidOperationException(Base64EncodeHelper.MmH(1650920715));
                }

                IdentityResult? result = null;
                // Locking takes two steps in this order. Identity's SetLockoutEndDateAsync fails
                // when lockout is not enabled for the user, so the flag is set first. An end date
                // of DateTimeOffset.MaxValue keeps the user locked indefinitely.
                if (request.EnableLockout)
                {
                    var enableLockoutResult = await this._userManager.SetLockoutEnabledAsync(user, true);
                    if (!enableLockoutResult.Succeeded)
                    {
                        this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                            enableLockoutResult.Errors.Select(e => e.Description).ToList()));
                        return enableLockoutResult.Succeeded;
                    }
                    result = await this._userManager.SetLockoutEndDateAsync(user, DateTimeOffset.MaxValue);
                }
                else
                {
                    // Unlocking clears the end date and then resets the failed-attempt count, but
                    // only if clearing succeeded. The LockoutEnabled flag is left as it is.
                    result = await this._userManager.SetLockoutEndDateAsync(user, null);
                    if (result.Succeeded)
                    {
                        result = await this._userManager.ResetAccessFailedCountAsync(user);
                    }
                }

                // Identity failures are logged and reported as false rather than thrown.
                if (!result.Succeeded)
                {
                    this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                        result.Errors.Select(e => e.Description).ToList()));
                    return result.Succeeded;
                }

                // Kill existing refresh tokens when locking a user out so they can't keep minting new access tokens.
                if (request.EnableLockout)
                {
                    // Runs only after the lock is saved. An exception here reaches the catch
                    // blocks with the lock already stored.
                    await this._refreshTokenRevocationService
                        .RevokeActiveTokensAsync(user.Id, Base64EncodeHelper.MmH(1650920781));
                }

                this._logger.LogInformation(request.EnableLockout ?
                    Base64EncodeHelper.MmH(1650920608) + user.UserName + Base64EncodeHelper.MmH(1650920576) :
                    Base64EncodeHelper.MmH(1650920608) + user.UserName + Base64EncodeHelper.MmH(1650920620));
                return result.Succeeded;
            }
            catch (InvalidOperationException e)
            {
                this._logger.LogError(e, e.Message);
                throw;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, e.Message);
                throw new BadRequestException(Base64EncodeHelper.MmH(1650921554));
            }
        }

        public async Task<DetailedUserAdminResponse> GetUserDetails(string id)
        {
            ThrowIf.Argument.IsEmpty(id, Base64EncodeHelper.MmH(1650920594));
            try
            {
                // Guid.Parse throws on a malformed id, and the general catch reports it as a
                // BadRequestException.
                var user = this._userRepo.GetUser(Guid.Parse(id));
                if (user == null)
                {
                    throw new InvalidOperationException(Base64EncodeHelper.MmH(1650920873) + id +
                                                         Base64EncodeHelper.MmH(1650920892));
                }
                
                // Returns contact fields only. Roles and lockout state are not part of the detail
                // response.
                var details = new DetailedUserAdminResponse
                {
                    Id = user.Id.ToString(),
                    Address = user.Address,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Username = user.UserName,
                    Phone = user.PhoneNumber
                };
                return details;
            }
            catch (InvalidOperationException e)
            {
                this._logger.LogError(e, e.Message);
                throw;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, e.Message);
                throw new BadRequestException(Base64EncodeHelper.MmH(1650921554));
            }
        }

        #region Private Methods

        private async Task<List<UserAdminDto>> GetUsersAsync()
        {
            // Looks up the caller's role by RoleId and turns its name into a UserRole. A missing
            // role leaves roleType null and the list empty. A name that is not a UserRole member
            // makes Enum.Parse throw, which GetUsers reports as a bad request.
            var role = await _roleManager.FindByIdAsync(this._userInfoProvider.CurrentUser.RoleId.ToString());
            var roleType = role == null ? null : Enum.Parse(typeof(UserRole), role.Name);
            var users = new List<UserEntry>();
            if (roleType != null)
            {
                // The default scope is the caller's customer id and role, passed to the
                // repository.
                users = this._userRepo.GetAll(this._userInfoProvider.CurrentUser.CustomerId, (UserRole)roleType);
            }

            // Roles whose enum value is lower than Customer replace the scoped list with every
            // user. This depends on the numeric order of UserRole members.
            if (roleType != null && (UserRole)roleType < UserRole.Customer)
            {
                users = [.. this._userRepo.GetAll()];
            }

            // Removes the caller's own account so the admin never sees or acts on it in the list.
            users.RemoveAll(this.ExcludeSameUser);

            return await this.MapUsersAsync(users);
        }

        /// <summary>
        /// Map the users to the admin list items
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        private async Task<List<UserAdminDto>> MapUsersAsync(List<UserEntry> users)
        {
            var tags = new List<UserAdminDto>();
            foreach (var u in users)
            {
                // Makes one role query per user, so the number of UserManager calls grows with the
                // list size.
                var roles = await this._userManager.GetRolesAsync(u);
                tags.Add(new UserAdminDto
                {
                    Id = u.Id.ToString(),
                    FirstName = u.FirstName,
                    LastName = u.LastName,
                    Username = u.UserName,
                    Phone = u.PhoneNumber,
                    Address = u.Address,
                    LockoutEnabled = u.IsPermanentlyLockedOut(),
                    CustomerId = u.CustomerId
                });
            }

            return tags;
        }

        /// <summary>
        /// Check if the request changes the user information
        /// </summary>
        /// <param name="user"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private bool HasUserInfoChanged(UserEntry user, AddUpdateAdminUserRequest request)
        {
            // Uses ordinal string comparison with no normalization, so a change in case, or null
            // versus empty, counts as a change. UpdateUser has already trimmed and lower-cased
            // request.Username by this point.
            return user.FirstName != request.FirstName ||
                   user.LastName != request.LastName ||
                   user.UserName != request.Username ||
                   user.PhoneNumber != request.Phone ||
                   user.Address != request.Address;
        }

        /// <summary>
        /// Replace the roles of the user with the given role
        /// </summary>
        /// <param name="user"></param>
        /// <param name="roleType"></param>
        /// <returns></returns>
        private async Task<IdentityResult> UpdateUserRole(UserEntry user, UserRole roleType)
        {
            var roleName = roleType.ToString();
            var currentRoles = await this._userManager.GetRolesAsync(user);
            // When the user already holds exactly this one role, it returns success without
            // writing. For example, ["Customer"] to Customer is a no-op, while
            // ["Customer","OpsLead"] to Customer removes both and then adds Customer.
            if (currentRoles.Count == 1 && currentRoles[0] == roleName)
            {
                return IdentityResult.Success;
            }
            if (currentRoles.Count > 0)
            {
                // Removal and addition are separate calls. If the add then fails, its failure is
                // returned with the old roles already removed.
                var removeResult = await this._userManager.RemoveFromRolesAsync(user, currentRoles);
                if (!removeResult.Succeeded)
                {
                    this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                        removeResult.Errors.Select(e => e.Description).ToList()));
                    return removeResult;
                }
            }
            var result = await this._userManager.AddToRoleAsync(user, roleName);
            if (!result.Succeeded)
            {
                this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                    result.Errors.Select(e => e.Description).ToList()));
            }
            return result;
        }

        /// <summary>
        /// Do insert the information to the target new user
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userRole"></param>
        /// <returns></returns>
        private async Task<IdentityResult> InsertUserAsync(AddUpdateAdminUserRequest request,
            bool isResetPasswordRequired,
            UserRole? userRole = null)
        {
            // Email and UserName both take the normalized username, and the customer comes from
            // the caller, not the request.
            var user = new UserEntry
            {
                CustomerId = this.GetCustomerId(request),
                FirstName = request.FirstName ?? string.Empty,
                LastName = request.LastName ?? string.Empty,
                Email = request.Username,
                PasswordResetRequired = !isResetPasswordRequired,
                UserName = request.Username,
                PhoneNumber = request.Phone,
                Address = request.Address
            };

            // An explicit userRole wins. Without one, the flag chooses OpsLead when set and
            // Customer otherwise.
            var roleType = userRole ?? (isResetPasswordRequired ? UserRole.OpsLead : UserRole.Customer);
            // When the flag is set, request.Password is not used and the value from
            // Base64EncodeHelper.MmH is passed to CreateAsync instead.
            var result = await this._userManager.CreateAsync(user,
                isResetPasswordRequired ? Base64EncodeHelper.MmH(1650920651) : request.Password);
            if (!result.Succeeded)
            {
                this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                    result.Errors.Select(e => e.Description).ToList()));
                return result;
            }
            // The user is already stored at this point. If adding the role fails, that failure is
            // returned and the created account remains without the role.
            result = await this._userManager.AddToRoleAsync(user, roleType.ToString());
            if (!result.Succeeded)
            {
                this._logger.LogError(string.Join(Base64EncodeHelper.MmH(1650920770),
                    result.Errors.Select(e => e.Description).ToList()));
                return result;
            }

            // Logs the names, username and assigned role only after both creation and role
            // assignment have succeeded.
            this._logger.LogInformation(Base64EncodeHelper.MmH(1650920480) + request.FirstName +
                                        Base64EncodeHelper.MmH(1650920510) + request.LastName +
                                        Base64EncodeHelper.MmH(1650920466) +
                                        Base64EncodeHelper.MmH(1650920476) + request.Username +
                                        Base64EncodeHelper.MmH(1650920554) + roleType +
                                        Base64EncodeHelper.MmH(1650920573));
            return result;
        }
        
        /// <summary>
        /// Get the customer id of the current login user
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Guid GetCustomerId(AddUpdateAdminUserRequest request)
        {
            // New accounts always get the signed-in user's customer id from the user context.
            return this._userInfoProvider.CurrentUser.UserContext.CustomerId;
        }
        
        /// <summary>
        /// Check if the user is the same as the current login user
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private bool ExcludeSameUser(UserEntry user)
        {
            // Used as a RemoveAll predicate, where true means the user is dropped, so only the
            // caller's own entry is removed.
            return user.Id == this._userInfoProvider.CurrentUser.UserId;
        }
        #endregion
    }
}
