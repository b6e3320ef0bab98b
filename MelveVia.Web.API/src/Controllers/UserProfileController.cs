using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

/// <summary>
/// Every action works on the currently signed-in user, so AuthorizationCheckType is None throughout
/// and there is no per-resource check.
/// </summary>
[Authorize]
[Route("api/[controller]")]
[ApiController]
public class UserProfileController : ControllerBase
{
  /// <summary>
  /// Profile reads, updates, password changes and strength scoring all go through this helper. The
  /// controller adds no logic of its own.
  /// </summary>
  private readonly IUserProfileHelper _helper;

  public UserProfileController(IUserProfileHelper userProfileHelper)
  {
    // Failing here exposes a missing registration when the controller is built.
    _helper = userProfileHelper ?? throw new ArgumentNullException(nameof(userProfileHelper));
  }

  /// <summary>
  /// Get user profile
  /// </summary>
  /// <remarks>
  /// Returns the profile details of the currently authenticated user.
  /// </remarks>
  [HttpGet("get-profile")]
  [EndpointSummary("Get user profile")]
  [EndpointDescription("Returns the profile details of the currently authenticated user.")]
  [ProducesResponseType(typeof(UserProfileResponse), StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
  [AuthorizationTypeFilter(AuthorizationCheckType.None)]
  public ActionResult<UserProfileResponse> GetProfile()
  {
    // This is synchronous, unlike the other actions. The documented 404 has to come from the
    // helper or the filters, because this method always returns Ok.
    var response = _helper.GetProfile();
    return Ok(response);
  }

  /// <summary>
  /// Update user profile
  /// </summary>
  /// <remarks>
  /// Updates the profile details of the currently authenticated user.
  /// </remarks>
  [HttpPost("update-profile")]
  [EndpointSummary("Update user profile")]
  [EndpointDescription("Updates the profile details of the currently authenticated user.")]
  [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
  [AuthorizationTypeFilter(AuthorizationCheckType.None)]
  [AuditTypeFilter("Audit_Update_User_Profile_Action", "Audit_Update_User_Profile_Error")]
  public async Task<ActionResult<bool>> UpdateProfile([FromBody] UserProfileRequest request)
  {
    // The bool from the helper is returned as is inside a 200, so a false value is still an HTTP
    // success.
    var response = await _helper.UpdateProfile(request);
    return Ok(response);
  }

  /// <summary>
  /// Change user password
  /// </summary>
  /// <remarks>
  /// Changes the password of the currently authenticated user. Requires the current password for verification.
  /// On success, also clears the password reset required flag if it was set.
  /// </remarks>
  [HttpPost("change-password")]
  [EndpointSummary("Change user password")]
  [EndpointDescription("Changes the password of the currently authenticated user. Requires the current password for verification. On success, also clears the password reset required flag if it was set.")]
  [ProducesResponseType(StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
  [AuthorizationTypeFilter(AuthorizationCheckType.None)]
  [AuditTypeFilter("Audit_Password_Changed_Info", "Audit_Password_Changed_Error")]
  public async Task<IActionResult> ChangePassword([FromBody] ChangePasswordRequest request)
  {
    // Verifying the current password and clearing the reset-required flag are documented for this
    // call but happen in the helper. The audit filter records success and failure under separate
    // keys.
    await _helper.ChangePassword(request);
    return Ok();
  }

  /// <summary>
  /// Check password strength
  /// </summary>
  /// <remarks>
  /// Evaluates the strength of the provided password and returns a score from 0 to 4: 0 (None), 1 (Weak), 2 (Medium), 3 (Strong), 4 (VeryStrong).
  /// A Strong password requires at least 12 characters including one uppercase letter, one lowercase letter, one digit, and one special character.
  /// </remarks>
  [HttpPost("check-password-strength")]
  [EndpointSummary("Check password strength")]
  [EndpointDescription("Evaluates the strength of the provided password and returns a score from 0 to 4: 0 (None), 1 (Weak), 2 (Medium), 3 (Strong), 4 (VeryStrong). A Strong password requires at least 12 characters including one uppercase letter, one lowercase letter, one digit, and one special character.")]
  [ProducesResponseType(typeof(int), StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [AuthorizationTypeFilter(AuthorizationCheckType.None)]
  [AuditTypeFilter("Audit_Check_Password_Strength_Action", "Audit_Check_Password_Strength_Error")]
  public ActionResult<int> CheckPasswordStrength([FromBody] CheckPasswordStrengthRequest request)
  {
    // The score is an int from 0 to 4 that the client maps to None through VeryStrong. Changing
    // that range breaks callers that depend on the documented values. This call is audited even
    // though nothing is stored.
    var response = _helper.CheckPasswordStrength(request.Pwd);
    return Ok(response);
  }
}
