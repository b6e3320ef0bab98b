/*
 * Serves a single authenticated GET at api/UserInfo that returns the calling user's info. The
 * controller keeps no state of its own: it passes the request straight to an injected
 * IUserInfoHelper and wraps the helper's result in a 200 response.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers;

[Authorize]
[Route("api/[controller]")]
[ApiController]
public class UserInfoController : ControllerBase
{
  private readonly IUserInfoHelper _helper;
  public UserInfoController(IUserInfoHelper userInfoHelper)
  {
    // Construction fails at once if dependency injection supplies null, so GetUserInfo can never
    // call into a missing helper.
    _helper = userInfoHelper ?? throw new ArgumentNullException(nameof(userInfoHelper));
  }

  /// <summary>
  /// Get User Info
  /// </summary>
  /// <remarks>
  /// Returns user info such as username, user initials, project count of the user and more.
  /// </remarks>
  [HttpGet]
  [EndpointSummary("Get User Info")]
  [EndpointDescription("Returns user info such as username, user initials, project count of the user and more.")]
  [ProducesResponseType(typeof(UserInfoResponse), StatusCodes.Status200OK)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
  [AuthorizationTypeFilter(AuthorizationCheckType.None)]
  public async Task<ActionResult<UserInfoResponse>> GetUserInfo()
  {
    // The helper gets no arguments, so it has to work out the current user from its own context.
    var userInfo = await _helper.GetUserInfo();
    return Ok(userInfo);
  }
}
