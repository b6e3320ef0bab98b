using MelveVia.Grpc.Common.Interfaces;
using NLog;
using ObbeNo.Common.Models;
using ObbeNo.Common.Notification;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.EmailNotifications;

namespace ObbeNo.MasterService.EmailNotifications;

/// <summary>
/// The primary's e-mail notifications: a project's schedule summary, built from its template
/// (<see cref="EmailNotificationType.ScheduledNotification"/>) and sent through the SMTP server
/// of the settings, and the templates kept in the cache.
/// </summary>
public class EmailNotificationsService : IEmailNotificationsService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(EmailNotificationsService));

    private readonly IEmailNotificationsManager _emailNotificationsManager;
    private readonly IEmailNotificationsRepository _emailNotificationsRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IMigrationSchedulingRepository _migrationSchedulingRepository;
    private readonly IEmailBuilder _emailBuilder;
    private readonly IEmailSender _emailSender;

    public EmailNotificationsService(IEmailNotificationsManager emailNotificationsManager, IEmailNotificationsRepository emailNotificationsRepository, IProjectRepository projectRepository,
        IConfigurationRepository configurationRepository, IMigrationSchedulingRepository migrationSchedulingRepository,
        IEmailBuilder emailBuilder, IEmailSender emailSender)
    {
        _emailNotificationsManager = emailNotificationsManager ?? throw new ArgumentNullException(nameof(emailNotificationsManager));
        _emailNotificationsRepository = emailNotificationsRepository ?? throw new ArgumentNullException(nameof(emailNotificationsRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _migrationSchedulingRepository = migrationSchedulingRepository ?? throw new ArgumentNullException(nameof(migrationSchedulingRepository));
        _emailBuilder = emailBuilder ?? throw new ArgumentNullException(nameof(emailBuilder));
        _emailSender = emailSender ?? throw new ArgumentNullException(nameof(emailSender));
    }

    /// <summary>
    /// The summary lists the project's scheduled batches, one a line (name and schedule type),
    /// dated in the template's time zone. The template is read as the cache keeps it (see
    /// <see cref="ReloadEmailTemplate"/>). A project with no such template, a disabled one or one
    /// with no address sends nothing.
    /// </summary>
    public async Task ProjectScheduleSummarySendEmail(Guid projectId)
    {
        var project = _projectRepository.GetById(projectId) ?? throw new ArgumentException($"The project {projectId} does not exist.", nameof(projectId));
        var stored = _emailNotificationsRepository.Get(projectId).FirstOrDefault(t => t.Type == EmailNotificationType.ScheduledNotification);
        var template = stored == null ? null : _emailNotificationsManager.Get(stored.Id);
        if (template == null || !template.Enable || string.IsNullOrWhiteSpace(template.Address))
        {
            Logger.Info("The schedule summary of project {0} is not sent: its template is disabled or has no address", projectId);
            return;
        }

        var schedule = _configurationRepository.GetConfigurationsByProjectId(projectId, false)
            .Select(c => (c.Name, Schedule: _migrationSchedulingRepository.Get(c.Id)))
            .Where(c => c.Schedule != null)
            .OrderBy(c => c.Name)
            .Select(c => $"{c.Name}: {c.Schedule!.ScheduleType}");
        var values = new Dictionary<string, string>
        {
            [EmailNotificationParameters.Project] = project.Domain,
            [EmailNotificationParameters.Date] = DateTime.UtcNow.AddHours(template.LocalTimeZone ?? 0).ToString("yyyy-MM-dd HH:mm"),
            [EmailNotificationParameters.Schedule] = string.Join("\n", schedule)
        };
        await _emailSender.SendAsync(_emailBuilder.Build(template, values));
    }

    public Task ReloadEmailTemplate(int id)
    {
        _emailNotificationsManager.ReloadInCache(id);
        return Task.CompletedTask;
    }
}
