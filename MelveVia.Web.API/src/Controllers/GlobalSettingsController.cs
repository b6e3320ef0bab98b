/*
 * Serves the installer download URL to admin callers by loading the global settings from the
 * configured database and copying one value into a response. No settings object outlives a call,
 * so each request reads the settings as they are stored at that moment.
 */
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.DataAccess;
using ObbeNo.Localization;
using System;

namespace MelveVia.Web.API.Controllers
{

    [Route("api/[controller]")]
    [Authorize]
    [ApiController]
    public class GlobalSettingsController : ControllerBase
    {
        private readonly IConnectionFactory _connectionFactory;

        public GlobalSettingsController(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(connectionFactory));
        }

        [EndpointSummary("Get installer URL")]
        [EndpointDescription("Returns the download URL for the MelveVia Migrate installer executable, as configured in the global settings.")]
        [HttpGet("installer-url")]
        [ProducesResponseType(typeof(GetInstallerUrlResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [PermissionFilter(ObbeNo.Common.User.UserRole.Admin)]
        [AuthorizationTypeFilter(Attributes.AuthorizationCheckType.None)]
        public GetInstallerUrlResponse GetInstallerUrl()
        {
            // The settings object is built for each request, on the database provider the whole web
            // API uses (PostgreSQL).
            var settings = new MelveVia.Migrate.Migration.Core.GlobalSettings(_connectionFactory.ConnectionString, MelveVia.Migrate.Common.Utils.ConfigurationDatabaseProvider.GetDatabaseProvider());
            settings.Load();
            // CheckSchema runs after Load on the same instance, and InstallerUrl is read only once
            // both calls have returned.
            settings.CheckSchema();

            return new GetInstallerUrlResponse()
            {
                InstallerUrl = settings.InstallerUrl
            };
        }
    }
}
