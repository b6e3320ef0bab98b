using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Provides endpoints for managing administrative users.
    /// </summary>
    [Route("api/[controller]")]
    [Authorize]

    [ApiController]
    public class AdminUserController : ControllerBase
    {
        /// <summary>
        /// All user listing, editing, creation and lock state changes go through this helper, and
        /// this controller only adds role checks, access checks and audit records around each call.
        /// </summary>
        private readonly IAdminUserHelper userHelper;

        public AdminUserController(IAdminUserHelper adminUserHelper)
        {
            // Construction fails if the helper is missing, so every action can use the field
            // without a null check.
            userHelper = adminUserHelper ?? throw new ArgumentNullException(nameof(adminUserHelper));
        }

        /// <summary>
        /// Retrieves a paginated list of users assigned to a selected customer.
        /// </summary>
        /// <remarks>
        /// Returns a data table response containing users for the caller's current customer,
        /// excluding the calling user. Supports filtering by search text and sorting by column.
        /// </remarks>
        /// <returns>
        /// A <see cref="AdminUsersDataTableResponse"/> containing the list of users and pagination
        /// information, or an error object when the request cannot be processed.
        /// </returns>
        [HttpGet("get-users")]
        [EndpointSummary("Get users")]
        [EndpointDescription("Returns a paginated list of users for the current customer, excluding the calling user. Supports filtering by search text and sorting by column.")]
        [ProducesResponseType(typeof(AdminUsersDataTableResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public async Task<ActionResult<AdminUsersDataTableResponse>> GetUsers()
        {
            // No request is bound, so the customer scope and the exclusion of the calling user
            // come from the caller's context inside the helper. The authorization type is None, so
            // the only gate on this call is the SystemAdmin role.
            AdminUsersDataTableResponse result = await userHelper.GetUsers();
            return Ok(result);
        }

        /// <summary>
        /// Updates user profile details, role, and optional password for an existing user.
        /// </summary>
        /// <remarks>
        /// Returns a boolean indicating whether the update succeeded.  Users may not
        /// edit their own account from this endpoint; use the profile controller instead.
        /// </remarks>
        /// <param name="request">The update request, including the user identifier and new field values.</param>
        /// <returns>
        /// <c>true</c> when the user record is updated successfully; otherwise an error response.
        /// </returns>
        [HttpPost("update-user")]
        [EndpointSummary("Update user")]
        [EndpointDescription("Updates the profile, role, and optionally the password of an existing user. Users cannot edit their own account through this endpoint; they must use the profile page instead.")]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.EditUser)]
        [AuditTypeFilter("Audit_User_Updated_Info", "Audit_Update_User_Error", MessageArgs = new[] { "Username" })]
        public async Task<ActionResult<bool>> UpdateUser([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] AddUpdateAdminUserRequest request)
        {
            // The EditUser check runs on the request object before this call, and the audit filter
            // records the outcome afterwards, using Username as the message argument. The
            // documented rule against editing one's own account is not enforced here, so it has to
            // hold in the EditUser check or in the helper.
            bool result = await userHelper.UpdateUser(request);
            return Ok(result);
        }

        /// <summary>
        /// Inserts a new user for the current customer context.
        /// </summary>
        /// <remarks>
        /// Creates a new user with the provided credentials and assigns the specified role. 
        /// </remarks>
        /// <param name="request">User details and role assignment for the new account.</param>
        /// <returns>
        /// <c>true</c> when the user is created successfully; otherwise an error response.
        /// </returns>
        [HttpPost("insert-user")]
        [EndpointSummary("Insert user")]
        [EndpointDescription("Creates a new user with the provided credentials and assigns the specified role. ")]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        [AuditTypeFilter("Audit_User_Added_Info", "Audit_Add_New_User_Error", MessageArgs = new[] { "Username" })]
        public async Task<ActionResult<bool>> InsertUser([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] AddUpdateAdminUserRequest request)
        {
            // Unlike UpdateUser, this action sets the authorization type to None, so no per-target
            // EditUser check applies to a new user. The customer scope has to come from the
            // helper. The insert is still audited under the add-user keys, with Username as the
            // message argument.
            bool result = await userHelper.InsertUser(request);
            return Ok(result);
        }

        /// <summary>
        /// Locks or unlocks the specified user account.
        /// </summary>
        /// <remarks>
        /// When EnableLockout is true, the user is locked out; when false, the user is unlocked.
        /// Users cannot lock or unlock their own account or System Administrator accounts.
        /// </remarks>
        /// <param name="request">The request containing the target user id and the desired lock state.</param>
        /// <returns>
        /// True when the state is updated successfully; otherwise an error response.
        /// </returns>
        [HttpPost("lock-unlock-user")]
        [EndpointSummary("Lock-Unlock user")]
        [EndpointDescription("Locks or unlocks the specified user account. When EnableLockout is true, the user is locked out; when false, the user is unlocked. Users cannot lock or unlock their own account or System Administrator accounts.")]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.EditUser)]
        [AuditTypeFilter("Audit_Change_User_State_Action", "Audit_Change_User_State_Error")]
        public async Task<ActionResult<bool>> LockUnlockUser([FromBody, AuthorizationMap(ParameterMap.ComplexObject)] UserLockUnlockRequest request)
        {
            // EnableLockout set to true locks the account and false unlocks it. The rules that
            // block changing one's own account or a System Administrator account are not enforced
            // in this action, so they have to hold in EditUser or in the helper. This audit filter
            // passes no MessageArgs, unlike the add and update actions.
            bool result = await userHelper.ChangeStateUser(request);
            return Ok(result);
        }

        /// <summary>
        /// Gets detailed information about a user including profile and role assignments.
        /// </summary>
        /// <remarks>
        /// Returns the profile information for the specified user, along with a list of
        /// roles that can be assigned to them. The available roles are filtered based on
        /// the current user's role hierarchy.
        /// </remarks>
        /// <param name="request">The request containing the user id.</param>
        /// <returns>
        /// A <see cref="DetailedUserAdminResponse"/> containing the profile and available roles.
        /// </returns>
        [HttpGet("get-user-details/{id}")]
        [EndpointSummary("Get user details")]
        [EndpointDescription("Returns the profile information for the specified user, along with a list of roles that can be assigned to them. The available roles are filtered based on the current user's role hierarchy.")]
        [ProducesResponseType(typeof(DetailedUserAdminResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [PermissionFilter(UserRole.SystemAdmin)]
        [AuthorizationTypeFilter(AuthorizationCheckType.EditUser)]
        public async Task<ActionResult<DetailedUserAdminResponse>> GetUserDetails([AuthorizationMap(ParameterMap.ComplexObject)] GetUserDetailsRequest request)
        {
            // The id comes from the route segment into GetUserDetailsRequest, and EditUser
            // authorizes that object before this call. As a result, reading a user's details
            // requires the same access as editing that user.
            DetailedUserAdminResponse result = await userHelper.GetUserDetails(request.Id);
            return Ok(result);
        }
    }
}
