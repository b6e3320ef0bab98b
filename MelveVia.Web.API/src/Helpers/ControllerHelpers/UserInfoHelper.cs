/*
 * Builds the profile summary for the signed-in user. It looks the user up by login through the
 * ASP.NET Core Identity user manager, counts the projects of the user's customer, takes the first
 * assigned role and derives uppercase initials. Any failure, including a user that cannot be
 * found, is logged, recorded as an audit error and surfaced as a BadRequestException.
 */
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.Domain.Interfaces;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    public class UserInfoHelper : IUserInfoHelper
    {
        private readonly ILogger<UserInfoHelper> _logger;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly UserManager<UserEntry> _userManager;
        private readonly IProjectRepository _projectRepo;
        private readonly IAuditManager _auditManager;

        public UserInfoHelper(ILogger<UserInfoHelper> logger,
            IUserInfoProvider userInfoProvider,
            UserManager<UserEntry> userManager,
            IProjectRepository projectRepo,
            IAuditManager auditManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _projectRepo = projectRepo ?? throw new ArgumentNullException(nameof(projectRepo));
            _auditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
        }

        /// <summary>
        /// Get user info
        /// </summary>
        /// <returns>User info</returns>
        public async Task<UserInfoResponse> GetUserInfo()
        {
            try
            {
                var userInfoResponse = new UserInfoResponse();

                // The lookup key is the current user's login, and the stored UserName then fills
                // both UserName and Login in the response.
                var userEntry = await _userManager.FindByNameAsync(_userInfoProvider.CurrentUser.Login);

                if (userEntry == null)
                {
                    _logger.LogError("Cannot find user with id '{userId}'", _userInfoProvider.CurrentUser.Login);
                    // The handler below catches this exception too, so a missing user is also
                    // audited and rethrown as a new BadRequestException with the same message.
                    throw new BadRequestException("UNPROCESSABLE ENTITY");
                }

                userInfoResponse.UserName = userEntry.UserName;
                userInfoResponse.Login = userEntry.UserName;
                // Projects are counted per customer, not per user.
                userInfoResponse.ProjectCount = _projectRepo.GetProjectsByCustomerId(userEntry.CustomerId).OrderBy(x => x.Domain).Count();
                userInfoResponse.UserId = userEntry.Id;

                var roleList = await _userManager.GetRolesAsync(userEntry);

                // Only the first role is reported; a user with no roles gets a null Role.
                userInfoResponse.Role = roleList.FirstOrDefault();

                // Example: FirstName " anna " and LastName "Berg" are trimmed and give their first
                // characters 'a' and 'B', which become "AB" after ToUpper. If neither name is set,
                // the first character of the login is used instead.
                var initials = new System.Text.StringBuilder();

                if (!string.IsNullOrEmpty(userEntry?.FirstName))
                    initials.Append(userEntry.FirstName.Trim(' ').FirstOrDefault());

                if (!string.IsNullOrEmpty(userEntry?.LastName))
                    initials.Append(userEntry.LastName.Trim(' ').FirstOrDefault());

                if (initials.Length == 0)
                    initials.Append(userInfoResponse.Login.First());

                userInfoResponse.Initials = initials.ToString().ToUpper();

                return userInfoResponse;
            }
            catch (Exception ex)
            {
                // The original exception is logged and audited, but callers receive only the
                // generic BadRequestException.
                _logger.LogError(ex, ex.Message);
                _auditManager.AuditError(MelveVia.Web.API.Audit.AuditEvents.GetUserInfo, ex);
                throw new BadRequestException("UNPROCESSABLE ENTITY");
            }
        }
    }
}
