/*
 * Serves one GET at api/Application that returns whatever application-info model the injected
 * helper builds. The controller adds no logic of its own: it binds nothing and wraps the helper's
 * result in a 200.
 */
using System;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Controllers
{
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class ApplicationController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor and only read afterwards.
        /// </summary>
        private readonly IApplicationHelper _appHelper;

        /// <summary>
        /// Throws when dependency injection supplies no helper, so construction fails instead of
        /// the action later dereferencing a null field.
        /// </summary>
        public ApplicationController(IApplicationHelper appHelper)
        {
            _appHelper =
                appHelper ?? throw new ArgumentNullException(Messages.ApplicationControllerNullMessage);
        }

        /// <summary>
        /// The class-level Authorize still applies to this action, so an unauthenticated caller
        /// gets 401 before the method runs. The None check type is the only authorization argument
        /// here that differs from those used on the other controllers.
        /// </summary>
        [HttpGet]
        [EndpointSummary("Get Application Info")]
        [EndpointDescription("Checks if a newer version of the application is present. The response contains a boolean value specifying if a new version is available.")]
        [ProducesResponseType(typeof(ApplicationInfoResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [AuthorizationTypeFilter(AuthorizationCheckType.None)]
        public ActionResult<ApplicationInfoResponse> GetApplicationInfo()
        {
            // The model is returned unchanged. An exception thrown by the helper propagates out of
            // the action without a try/catch.
            var response = _appHelper.GetApplicationInfoModel();

            return Ok(response);
        }
    }
}
