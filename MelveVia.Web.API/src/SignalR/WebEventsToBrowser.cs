/*
 * Each public event method picks one of three routing helpers, and the helpers narrow the audience
 * step by step. ToBatch parses a configuration id and finds its project, ToProject finds the
 * project's customer, and Send filters MainHub's tracked connections by a predicate over each
 * connection's UserInfo. A lookup that finds nothing ends the chain with an already completed
 * task, so the event is dropped without an exception. Nothing is stored between calls; only the
 * repositories and the user-info provider are read.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using Microsoft.AspNetCore.SignalR;
using ObbeNo.Common.Notification;
using ObbeNo.Common.SignalR;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API.SignalR;

/// <summary>
/// Pushes the migration service's and the web API's events to the portals' hub connections, each
/// under the name of its event (the member's name, e.g. "OnMigrationStateChanged") with the event
/// as its argument. An event of a batch or project reaches the users of the project's customer; one
/// raised by a request reaches the users of the requesting user's customer; a user's event reaches
/// that user; the secondary services' update reaches everyone. New notifications go through the
/// notifier.
/// </summary>
public class WebEventsToBrowser : IWebEventsToBrowser
{
    /// <summary>
    /// Messages go to connection ids; which ids receive one comes from MainHub.Connections, not
    /// from SignalR groups.
    /// </summary>
    private readonly IHubContext<MainHub> _hub;
    private readonly INotifier _notifier;
    /// <summary>
    /// Consulted only by ToRequester, for the caller's authentication and customer.
    /// </summary>
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IProjectRepository _projectRepository;

    public WebEventsToBrowser(IHubContext<MainHub> hub, INotifier notifier, IUserInfoProvider userInfoProvider,
        IConfigurationRepository configurationRepository, IProjectRepository projectRepository)
    {
        // Every dependency is checked here, so the helpers below use the fields without null
        // checks.
        _hub = hub ?? throw new ArgumentNullException(nameof(hub));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
    }

    /// <summary>
    /// MigrationId is handed to ToBatch as a configuration id, so it must parse as a Guid naming a
    /// stored configuration.
    /// </summary>
    public Task OnMigrationStateChanged(OverallMigrationStateInfo state) => ToBatch(state.MigrationId, nameof(OnMigrationStateChanged), state);

    /// <summary>
    /// This event does not go through the hub: the notifier handles it, and the task returned is
    /// already complete, so awaiting it returns at once.
    /// </summary>
    public Task OnNewNotification(NewNotificationInfo notification)
    {
        _notifier.Notify(notification);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The predicate accepts every tracked user, so all connections receive the call, with no
    /// arguments.
    /// </summary>
    public Task OnSlavesUpdated() => Send(_ => true, nameof(OnSlavesUpdated));

    /// <summary>
    /// The Guid is turned into a string only for ToBatch to parse it back; Guid.ToString gives a
    /// form TryParse accepts, so the same id results.
    /// </summary>
    public Task OnGenerateReportCompleted(GenerateReportCompletedInfo info) => ToBatch(info.ConfigurationId.ToString(), nameof(OnGenerateReportCompleted), info);

    public Task OnProjectConfigurationChanged(ProjectConfigurationChangedInfo info) => ToBatch(info.ConfigurationId, nameof(OnProjectConfigurationChanged), info);

    public Task OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info) => ToRequester(nameof(OnExportRedisMigrationHistoryCompleted), info);

    public Task OnEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info) => ToProject(info.ProjectId, nameof(OnEnvironmentScanStateChanged), info);

    public Task OnPowerShellStopped(PowerShellEventResult request) => ToBatch(request.ConfigurationId.ToString(), nameof(OnPowerShellStopped), request);

    public Task OnArchivedProjectDeleted(ArchivedProjectDeletedInfo archivedProjectDeleted) => ToProject(archivedProjectDeleted.ProjectId, nameof(OnArchivedProjectDeleted), archivedProjectDeleted);

    public Task OnMigrationReadinessComplete(MigrationReadinessEventResult eventResult) => ToBatch(eventResult.ConfigurationId.ToString(), nameof(OnMigrationReadinessComplete), eventResult);

    public Task OnMigrationReadinessPolling(MigrationReadinessEventResult eventResult) => ToBatch(eventResult.ConfigurationId.ToString(), nameof(OnMigrationReadinessPolling), eventResult);

    public Task OnProjectRenamed(string projectName) => ToRequester(nameof(OnProjectRenamed), projectName);

    /// <summary>
    /// With nothing passed to params, args is an empty array, so the client handler is invoked with
    /// no arguments.
    /// </summary>
    public Task OnProjectDeleted() => ToRequester(nameof(OnProjectDeleted));

    /// <summary>
    /// Two arguments go in this order: the validity flag first, then the message.
    /// </summary>
    public Task OnLicenseApplied(bool licenseIsValid, string licenseMessage) => ToRequester(nameof(OnLicenseApplied), licenseIsValid, licenseMessage);

    /// <summary>
    /// Only connections whose UserId equals the event's UserId match, whatever customer they belong
    /// to.
    /// </summary>
    public Task OnOfficeDelegatedOAuth2Completed(OfficeDelegatedOAuth2CompletedEvent eventResult) => Send(u => u.UserId == eventResult.UserId, nameof(OnOfficeDelegatedOAuth2Completed), eventResult);

    public Task OnLargeFileUploadCompleted(LargeFileUploadCompletedEventArgs eventResult) => ToRequester(nameof(OnLargeFileUploadCompleted), eventResult);

    private Task ToBatch(string configurationId, string method, params object[] args)
    {
        // A configuration id that is not a Guid, such as "abc", fails TryParse and never reaches
        // the repository.
        var configuration = Guid.TryParse(configurationId, out var id) ? _configurationRepository.GetById(id) : null;
        // A missing configuration, or an id that failed to parse, yields a completed task and
        // sends nothing.
        return configuration == null ? Task.CompletedTask : ToProject(configuration.ProjectId, method, args);
    }

    private Task ToProject(Guid projectId, string method, params object[] args)
    {
        // A project missing from the repository drops the event; otherwise every tracked
        // connection with the project's CustomerId receives it.
        var project = _projectRepository.GetById(projectId);
        return project == null ? Task.CompletedTask : Send(u => u.CustomerId == project.CustomerId, method, args);
    }

    private Task ToRequester(string method, params object[] args)
    {
        // Without an authenticated user there is no customer to target, so nothing is sent.
        if (!_userInfoProvider.IsAuthenticated)
        {
            return Task.CompletedTask;
        }

        // The customer id is read once and captured, so the filter does not query the provider for
        // each connection.
        var customerId = _userInfoProvider.CurrentUser.CustomerId;
        return Send(u => u.CustomerId == customerId, method, args);
    }

    private Task Send(Func<UserInfo, bool> to, string method, params object[] args)
    {
        // FilterConnections turns the predicate into connection ids, and SendCoreAsync invokes the
        // method on exactly those clients with args as its parameters.
        return _hub.Clients.Clients(MainHub.Connections.FilterConnections(to)).SendCoreAsync(method, args);
    }
}
