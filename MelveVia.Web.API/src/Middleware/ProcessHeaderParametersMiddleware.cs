/*
 * Narrows an authenticated user's working context to one project or configuration named in request
 * headers, after checking that it belongs to the user's customer and is not archived. A project id
 * header wins, and the configuration id header is read only when the project header is absent,
 * unparsable or the empty GUID. Lookups go through the cache manager with a 60-minute expiry
 * before falling back to the repositories. On success the current user's configuration info is
 * updated and stored back through the user-info provider. On failure a BadRequestException or
 * UnauthorizedException is thrown and the next middleware is not reached.
 */
using MelveVia.Migrate.Common;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using ObbeNo.Common;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API.Middleware
{
    /// <summary>
    /// Processes project and configuration header parameters of requests.
    /// </summary>
    public class ProcessHeaderParametersMiddleware
    {
        private readonly RequestDelegate _nextMiddleware;
        private readonly ILogger<ProcessHeaderParametersMiddleware> _logger;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IProjectRepository _projectRepository;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly ICacheManager _cacheManager;

        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="ProcessHeaderParametersMiddleware"/> class.
        /// </para>
        /// </summary>
        /// <param name="nextMiddleware">The next middleware.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="userInfoProvider">The UserInfoProvider.</param>
        /// <param name="projectRepository">The project repository.</param>
        /// <param name="configurationRepository">The configuration repository.</param>
        /// <param name="cacheManager">The cache manager.</param>
        public ProcessHeaderParametersMiddleware(
            RequestDelegate nextMiddleware,
            ILogger<ProcessHeaderParametersMiddleware> logger,
            IUserInfoProvider userInfoProvider,
            IProjectRepository projectRepository,
            IConfigurationRepository configurationRepository,
            ICacheManager cacheManager)
        {
            _nextMiddleware = nextMiddleware ?? throw new System.ArgumentNullException(nameof(nextMiddleware));
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            _userInfoProvider = userInfoProvider ?? throw new System.ArgumentNullException(nameof(userInfoProvider));
            _configurationRepository = configurationRepository ?? throw new System.ArgumentNullException(nameof(configurationRepository));
            _projectRepository = projectRepository ?? throw new System.ArgumentNullException(nameof(projectRepository));
            _cacheManager = cacheManager ?? throw new System.ArgumentNullException(nameof(cacheManager));
        }

        /// <summary>
        /// Processes the header parameters.
        /// </summary>
        /// <param name="context">The HttpContext.</param>
        /// <returns>A task.</returns>
        public async Task InvokeAsync(HttpContext context)
        {
            // Unauthenticated requests have no customer to check against, so both headers are
            // ignored for them.
            if (!_userInfoProvider.IsAuthenticated)
            {
                await _nextMiddleware(context);
                return;
            }
            // The customer id is read once up front and compared against the owner of whichever
            // project or configuration is requested.
            var clientCustomerId = _userInfoProvider.CurrentUser.CustomerId;
            #region HTTP header parameters
            var headerProjectIdValue = context.Request.Headers["X-PB-PROJECT-ID"].FirstOrDefault();
            // An empty GUID counts as no header, so it falls through to the configuration-header
            // branch.
            if (Guid.TryParse(headerProjectIdValue, out var projectId) && projectId != Guid.Empty)
            {
                // A project that is not found gives BadRequestException; one that is found but
                // owned by another customer or archived gives UnauthorizedException. Both messages
                // include the user's login and id.
                var project = GetProjectEntry(projectId);
                if (project == null)
                {
                    throw new BadRequestException($"القيمة X-PB-PROJECT-ID: {projectId} غير صالحة - لم يتم العثور عليها، المستخدم: {_userInfoProvider.CurrentUser.Login}، المعرف: {_userInfoProvider.CurrentUser.UserId}");
                }

                if (project.CustomerId != clientCustomerId || project.IsArchived)
                {
                    throw new UnauthorizedException($"لاتملك صلاحيات للوصول الى المشروع المحدد، المستخدم: {_userInfoProvider.CurrentUser.Login}، المعرف: {_userInfoProvider.CurrentUser.UserId}");
                }

                // The current user object is changed in place and then passed back to
                // SetCurrentUser, so whatever the provider does on set sees the new project id.
                _userInfoProvider.CurrentUser.ConfigurationInfo.ProjectId = projectId;
                _userInfoProvider.SetCurrentUser(_userInfoProvider.CurrentUser);
                _logger.LogTrace("{Type} = {@Value}", "HttpHeader", projectId);
            }
            else
            {
                // The configuration header is consulted only in this branch, so when a valid
                // project header is present it is ignored even if it is also sent.
                var headerConfigIdValue = context.Request.Headers["X-PB-CONFIG-ID"].FirstOrDefault();
                if (Guid.TryParse(headerConfigIdValue, out var configurationId) && configurationId != Guid.Empty)
                {
                    var config = GetConfigShortInfoEntry(configurationId);
                    if (config == null)
                    {
                        throw new BadRequestException($"القيمة X-PB-CONFIG-ID: {configurationId} غير صالحة - لم يتم العثور عليها، المستخدم: {_userInfoProvider.CurrentUser.Login}، المعرف: {_userInfoProvider.CurrentUser.UserId}");
                    }

                    if (config.CustomerId != clientCustomerId || config.IsProjectArchived)
                    {
                        throw new UnauthorizedException($"لاتملك صلاحيات للوصول الى المشروع المحدد، المستخدم: {_userInfoProvider.CurrentUser.Login}، المعرف: {_userInfoProvider.CurrentUser.UserId}");
                    }

                    // A configuration header sets the project too, taken from the configuration's
                    // own record, so the two ids stay consistent; ApplicationName receives the
                    // configuration id as text, not the configuration's name.
                    _userInfoProvider.CurrentUser.ConfigurationInfo.ProjectId = config.ProjectId;
                    _userInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId = config.ConfigurationId;
                    _userInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationName = config.Name;
                    _userInfoProvider.CurrentUser.ConfigurationInfo.ApplicationName = config.ConfigurationId.ToString();

                    _userInfoProvider.SetCurrentUser(_userInfoProvider.CurrentUser);
                    _logger.LogTrace("{Type} = {@Value}", "HttpHeader", configurationId);
                }
            }
            #endregion
            await _nextMiddleware(context);
        }

        /// <summary>
        /// The expiry is an absolute local time one hour ahead, so a change to archiving or
        /// ownership reaches this check only once the cached entry expires.
        /// </summary>
        private ProjectEntry? GetProjectEntry(Guid projectId)
        {
            return _cacheManager.GetOrAddClass(
                CacheKeyProject(projectId),
                () => _projectRepository.GetById(projectId),
                DateTime.Now.AddMinutes(60));
        }

        private ConfigShortInfoEntry? GetConfigShortInfoEntry(Guid configId)
        {
            return _cacheManager.GetOrAddClass(
                CacheKeyConfig(configId),
                () => _configurationRepository.GetShortInfo(configId),
                DateTime.Now.AddMinutes(60));
        }

        /// <summary>
        /// Separate prefixes keep a project and a configuration with the same GUID from sharing a
        /// cache entry.
        /// </summary>
        private string CacheKeyConfig(Guid configId) => $"pb_config_sinfo_{configId}";
        private string CacheKeyProject(Guid projectId) => $"pb_project_info_{projectId}";
    }
}
