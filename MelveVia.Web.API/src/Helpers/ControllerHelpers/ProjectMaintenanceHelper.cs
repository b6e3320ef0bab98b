/*
 * Runs maintenance actions against a project or a platform connection through the tools service,
 * on behalf of the signed-in user. Each public method loads the target entity first, so a missing
 * project or connection raises NotFoundException before any tools call. It then sends a request
 * stamped with the current user's customer, user, IP address, session and user agent. A successful
 * result becomes a localized confirmation string; a failure is logged as a warning and thrown as
 * BadRequestException carrying a localized message. Project actions name the resolved domain in
 * their messages; the Dropbox action names the connection.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Localization;
using ObbeNo.Localization;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

/// <summary>
/// Holds only the injected collaborators and keeps no per-call state, so one instance can serve
/// repeated calls as long as the providers it wraps can.
/// </summary>
public class ProjectMaintenanceHelper : IProjectMaintenanceHelper
{
    private readonly ILogger<ProjectMaintenanceHelper> _logger;
    /// <summary>
    /// Supplies the caller identity and request context that is copied into every tools request and
    /// read at call time rather than cached.
    /// </summary>
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IProjectRepository _projectRepository;
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IToolsService _toolsService;
    /// <summary>
    /// Used only by ResolveDomain to look up the domain of a project's destination connection.
    /// </summary>
    private readonly IProjectConnectionRepository _projectConnectionRepository;
    /// <summary>
    /// Turns the notification keys and their domain or name argument into the user-facing strings
    /// returned or thrown.
    /// </summary>
    private readonly ILocalizationProvider _localizationProvider;

    public ProjectMaintenanceHelper(ILogger<ProjectMaintenanceHelper> logger,
        IPlatformConnectionRepository platformConnectionRepository,
        IUserInfoProvider userInfoProvider,
        IProjectRepository projectRepository,
        IToolsService toolsService,
        IProjectConnectionRepository projectConnectionRepository,
        ILocalizationProvider localizationProvider)
    {
        // Each dependency is checked here, so a misconfigured container fails at construction
        // instead of on the first maintenance call.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
        _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
    }

    public string ClearMigrationHistory(Guid projectId)
    {
        // Guards the project id before the repository lookup.
        ThrowIf.Argument.IsEmpty(projectId);

        // Loading the project here means an unknown id throws NotFoundException and the
        // history-clearing request is never sent.
        var project = GetProject(projectId);

        // Build the context request from CurrentUser
        var request = new ClearHistoryRequest
        {
            ProjectId = projectId,
            CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            UserId = _userInfoProvider.CurrentUser.UserId,
            IpAddress = _userInfoProvider.CurrentUser.UserContext.IpAddress,
            SessionId = _userInfoProvider.CurrentUser.UserContext.SessionId,
            UserAgent = _userInfoProvider.CurrentUser.UserContext.UserAgent
        };

        // The tools call runs before the domain lookup, so a failure in ResolveDomain can still
        // surface after history has already been cleared.
        var result = _toolsService.ClearHistory(request);
        // The domain is resolved on both paths because the success and failure messages each embed
        // it; for example a destination domain of "dest.example" overrides a project domain of
        // "proj.example".
        var domain = ResolveDomain(projectId, project.Domain);

        if (result.Success)
        {
            var message = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearMigrationHistory.CLEAR_HISTORY_SUCCESS_MSG, domain);
            return message.Localize(_localizationProvider);
        }

        // The service's own status message goes only to the log, while the caller sees just the
        // localized failure text.
        _logger.LogWarning("ClearMigrationHistory failed: {Message} for project {ProjectId}", result.Status.Message, projectId);
        var bodyMessage = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearMigrationHistory.CLEAR_HISTORY_FAIL_MSG, domain).Localize(_localizationProvider);
        // Callers receive either the success string or this exception, never a failure string as a
        // return value.
        throw new BadRequestException(bodyMessage);
    }

    public string ClearCacheGoogleTokens(Guid projectId)
    {
        ThrowIf.Argument.IsEmpty(projectId);

        var project = GetProject(projectId);
        // Shares one request builder with the other project-scoped token and mapping actions; only
        // the ClearMigrationHistory action builds its own request type.
        var request = BuildDomainToolsRequest(projectId);

        var result = _toolsService.ClearCacheGoogleToken(request);
        // Resolved after the call, as in the other project actions, for use in both outcome
        // messages.
        var domain = ResolveDomain(projectId, project.Domain);

        if (result.Success)
        {
            return NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheGoogle.CLEAR_TOKENS_SUCCESS_MSG, domain).Localize(_localizationProvider);
        }

        _logger.LogWarning("ClearCacheGoogleTokens failed: {Message} for project {ProjectId}", result.Status.Message, projectId);
        var bodyMessage = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearMigrationHistory.CLEAR_HISTORY_FAIL_MSG, domain).Localize(_localizationProvider);
        throw new BadRequestException(bodyMessage);
    }

    public string ClearCacheOffice365Tokens(Guid projectId)
    {
        ThrowIf.Argument.IsEmpty(projectId);

        var project = GetProject(projectId);
        // Same project-scoped request as the other cache actions; only the tools service method
        // and the message keys differ.
        var request = BuildDomainToolsRequest(projectId);

        var result = _toolsService.ClearCacheOffice365Token(request);
        var domain = ResolveDomain(projectId, project.Domain);

        if (result.Success)
        {
            return NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheOffice365.CLEAR_TOKENS_SUCCESS_MSG, domain).Localize(_localizationProvider);
        }

        _logger.LogWarning("ClearCacheOffice365Tokens failed: {Message} for project {ProjectId}", result.Status.Message, projectId);
        var bodyMessage = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheOffice365.CLEAR_TOKENS_FAIL_MSG, domain).Localize(_localizationProvider);
        throw new BadRequestException(bodyMessage);
    }

    public string ClearCacheBoxTokens(Guid projectId)
    {
        ThrowIf.Argument.IsEmpty(projectId);

        var project = GetProject(projectId);
        var request = BuildDomainToolsRequest(projectId);

        var result = _toolsService.ClearCacheBoxToken(request);
        var domain = ResolveDomain(projectId, project.Domain);

        if (result.Success)
        {
            return NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheBox.CLEAR_TOKENS_SUCCESS_MSG, domain).Localize(_localizationProvider);
        }

        _logger.LogWarning("ClearCacheBoxTokens failed: {Message} for project {ProjectId}", result.Status.Message, projectId);
        var bodyMessage = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheBox.CLEAR_TOKENS_FAIL_MSG, domain).Localize(_localizationProvider);
        throw new BadRequestException(bodyMessage);
    }

    public string ClearGoogleDriveMappings(Guid projectId)
    {
        ThrowIf.Argument.IsEmpty(projectId);

        var project = GetProject(projectId);
        // Mapping actions reuse the Google cache message group but have their own success and
        // failure keys.
        var request = BuildDomainToolsRequest(projectId);

        var result = _toolsService.ClearGoogleDriveMappings(request);
        var domain = ResolveDomain(projectId, project.Domain);

        if (result.Success)
        {
            return NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_DRIVE_MAPPINGS_SUCCESS_MSG, domain).Localize(_localizationProvider);
        }

        _logger.LogWarning("ClearGoogleDriveMappings failed: {Message} for project {ProjectId}", result.Status.Message, projectId);
        var bodyMessage = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_DRIVE_MAPPINGS_FAIL_MSG, domain).Localize(_localizationProvider);
        throw new BadRequestException(bodyMessage);
    }

    public string ClearGoogleVaultMappings(Guid projectId)
    {
        ThrowIf.Argument.IsEmpty(projectId);

        var project = GetProject(projectId);
        var request = BuildDomainToolsRequest(projectId);

        var result = _toolsService.ClearGoogleVaultMappings(request);
        var domain = ResolveDomain(projectId, project.Domain);

        if (result.Success)
        {
            return NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_VAULT_MAPPINGS_SUCCESS_MSG, domain).Localize(_localizationProvider);
        }

        _logger.LogWarning("ClearGoogleVaultMappings failed: {Message} for project {ProjectId}", result.Status.Message, projectId);
        var bodyMessage = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheGoogle.CLEAR_GOOGLE_VAULT_MAPPINGS_FAIL_MSG, domain).Localize(_localizationProvider);
        throw new BadRequestException(bodyMessage);
    }

    public string ClearCacheDropboxTokens(int connectionId)
    {
        // Dropbox tokens are cleared per connection rather than per project, so the lookup goes
        // through the platform connection repository, and an id with no entry throws
        // NotFoundException before the tools call.
        var connection = GetConnection(connectionId);

        // Carries the connection id in place of a project id, alongside the same user context
        // fields the project requests use.
        var request = new ClearConnectionDropboxTokensRequest
        {
            ConnectionId = connectionId,
            CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            UserId = _userInfoProvider.CurrentUser.UserId,
            IpAddress = _userInfoProvider.CurrentUser.UserContext.IpAddress,
            SessionId = _userInfoProvider.CurrentUser.UserContext.SessionId,
            UserAgent = _userInfoProvider.CurrentUser.UserContext.UserAgent
        };

        var result = _toolsService.ClearConnectionDropboxTokens(request);

        if (result.Success)
        {
            // The connection name, not a domain, fills the message, because this action has no
            // project to resolve a domain from.
            return NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheDropbox.CLEAR_TOKENS_SUCCESS_MSG, connection.Name).Localize(_localizationProvider);
        }

        // Logs the connection id, since there is no project id on this path.
        _logger.LogWarning("ClearCacheDropboxTokens failed: {Message} for connection {ConnectionId}", result.Status.Message, connectionId);
        var bodyMessage = NotificationMessage.Create(LocalizationKeys.MaintenanceTab.ClearCacheDropbox.CLEAR_TOKENS_FAIL_MSG, connection.Name).Localize(_localizationProvider);
        throw new BadRequestException(bodyMessage);
    }

    /// <summary>
    /// Resolves the effective domain to display for the given project:
    /// the destination connection's domain when present, otherwise the project's own domain.
    /// </summary>
    private string ResolveDomain(Guid projectId, string projectDomain)
    {
        // Queried on every call with no caching, so each project action costs one extra repository
        // read.
        var destConnectionDomain = _projectConnectionRepository.GetProjectDomainFromDestConnection(projectId);
        // Whitespace-only values count as absent, so a blank destination domain such as "  " falls
        // back to the project's domain.
        if (!string.IsNullOrWhiteSpace(destConnectionDomain))
        {
            return destConnectionDomain;
        }

        // Returned as stored, which may itself be null or empty if the project has no domain set.
        return projectDomain;
    }

    private ProjectEntry GetProject(Guid projectId)
    {
        // A null result from the repository is the only signal treated as not found here.
        var project = _projectRepository.GetById(projectId);
        if (project == null)
        {
            // The message embeds the Guid so the log or response identifies which project was
            // missing.
            throw new NotFoundException($"Project with ID {projectId} not found");
        }

        return project;
    }

    private PlatformConnectionEntry GetConnection(int connectionId)
    {
        // Same not-found contract as GetProject, applied to platform connections keyed by an
        // integer id.
        var connection = _platformConnectionRepository.GetById(connectionId);
        if (connection == null)
        {
            throw new NotFoundException($"Connection with ID {connectionId} not found");
        }

        return connection;
    }

    /// <summary>
    /// Reads CurrentUser afresh each time, so the request reflects the user context of the call in
    /// progress.
    /// </summary>
    private DomainToolsRequest BuildDomainToolsRequest(Guid projectId)
    {
        return new DomainToolsRequest
        {
            ProjectId = projectId,
            CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            UserId = _userInfoProvider.CurrentUser.UserId,
            IpAddress = _userInfoProvider.CurrentUser.UserContext.IpAddress,
            SessionId = _userInfoProvider.CurrentUser.UserContext.SessionId,
            UserAgent = _userInfoProvider.CurrentUser.UserContext.UserAgent
        };
    }
}
