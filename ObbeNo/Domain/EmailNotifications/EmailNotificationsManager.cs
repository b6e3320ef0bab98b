/*
 * Reads and writes a project's e-mail notification templates through the repository, keeping each
 * template's type-specific settings as camelCase JSON beside its row. Get by id serves from the
 * cache and fills it on a miss through ReloadInCache. Update writes the row and JSON, then evicts
 * the cached entry. Typed turns a row and its JSON into the model subclass of its type.
 */
using System.Text.Json;
using MelveVia.Migrate.Common;
using ObbeNo.Common.Models;
using ObbeNo.Common.Notification;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Models.EmailNotifications;
using ObbeNo.Localization;

namespace ObbeNo.Domain.EmailNotifications;

/// <summary>
/// The templates over their table, the settings of a type kept as JSON beside them; a template
/// read once is kept for a while under its id.
/// </summary>
public class EmailNotificationsManager : IEmailNotificationsManager
{
    private static readonly TimeSpan TemplateLifetime = TimeSpan.FromMinutes(30);

    private readonly IEmailNotificationsRepository _repository;
    private readonly ICacheProvider _cacheProvider;

    public EmailNotificationsManager(IEmailNotificationsRepository repository, ICacheProvider cacheProvider)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
    }

    public EmailNotificationModel? Get(int id)
    {
        if (_cacheProvider.Get<EmailNotificationModel>(CacheKey(id)) is { } cached)
        {
            return cached;
        }

        ReloadInCache(id);
        // The template is read back from the cache after reloading. It is null when the repository
        // has no row for the id, because ReloadInCache then adds nothing.
        return _cacheProvider.Get<EmailNotificationModel>(CacheKey(id));
    }

    public IEnumerable<EmailNotificationModel> Get(Guid projectId)
    {
        var stored = _repository.Get(projectId).ToList();
        // For each notification type with no stored row, a default row for the project is inserted
        // and added to the list, so the result covers every type, even for a new project.
        foreach (var type in Enum.GetValues<EmailNotificationType>().Where(t => stored.All(s => s.Type != t)))
        {
            var model = new EmailNotificationModel { ProjectId = projectId, Type = type };
            _repository.Insert(model);
            stored.Add(model);
        }

        // Results are ordered by type, and each row is combined with its JSON through a separate
        // GetData call. This path neither reads nor fills the cache.
        return stored.OrderBy(s => s.Type).Select(s => Typed(s, _repository.GetData(s.Id))).ToList();
    }

    public void Update(EmailNotificationModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        // Only the four typed subclasses carry settings. A plain model yields null, which is
        // passed on as null data instead of serialized JSON.
        object? data = model switch
        {
            MigrationSummaryEmailNotificationModel m => m.Data,
            ScheduledEmailNotificationModel m => m.Data,
            MigrationItemFailedNotificationModel m => m.Data,
            MigrationItemCompletedEmailNotificationModel m => m.Data,
            _ => null
        };
        // Uses the same camelCase options that Read uses, so the stored JSON reads back into the
        // same settings type.
        _repository.Update(model, data == null ? null : JsonSerializer.Serialize(data, data.GetType(), SystemTextJsonOptions.CamelCase));
        // Evicting after the write makes the next Get by id reload the changed row instead of
        // returning the old cached copy.
        _cacheProvider.Remove(CacheKey(model.Id));
    }

    public void ReloadInCache(int id)
    {
        // Removed first so that a row which no longer exists is not left in the cache.
        _cacheProvider.Remove(CacheKey(id));
        var model = _repository.GetById(id);
        if (model != null)
        {
            _cacheProvider.Add(CacheKey(id), Typed(model, _repository.GetData(id)), TemplateLifetime);
        }
    }

    /// <summary>
    /// The place holders the migration service fills into a template of the type, each described
    /// by the text of the key <c>EmailNotificationParameter_</c> + its name.
    /// </summary>
    public IReadOnlyCollection<EmailNotificationParameter> GetParameters(ILocalizationProvider localizationProvider, EmailNotificationType type)
    {
        ArgumentNullException.ThrowIfNull(localizationProvider);
        return EmailNotificationParameters.For(type)
            .Select(name => new EmailNotificationParameter { Name = name, Description = localizationProvider.Get("EmailNotificationParameter_" + name) })
            .ToList();
    }

    /// <summary>
    /// The model of the template's type, with its stored settings.
    /// </summary>
    public static EmailNotificationModel Typed(EmailNotificationModel row, string? data)
    {
        // A type outside the four known ones yields a plain EmailNotificationModel with no
        // settings.
        EmailNotificationModel model = row.Type switch
        {
            EmailNotificationType.End => new MigrationSummaryEmailNotificationModel { Data = Read<MigrationSummaryEmailNotificationData>(data) },
            EmailNotificationType.ScheduledNotification => new ScheduledEmailNotificationModel { Data = Read<ScheduledEmailNotificationData>(data) },
            EmailNotificationType.MigrationItemFailed => new MigrationItemFailedNotificationModel { Data = Read<MigrationItemFailedNotificationData>(data) },
            EmailNotificationType.MigrationItemCompleted => new MigrationItemCompletedEmailNotificationModel { Data = Read<UserCompletedEmailNotificationData>(data) },
            _ => new EmailNotificationModel()
        };
        // The switch created a new object, so the common columns are copied onto it from the row.
        model.Id = row.Id;
        model.ProjectId = row.ProjectId;
        model.Enable = row.Enable;
        model.Type = row.Type;
        model.Address = row.Address;
        model.Subject = row.Subject;
        model.Body = row.Body;
        model.LocalTimeZone = row.LocalTimeZone;
        return model;
    }

    /// <summary>
    /// Null or empty JSON, and JSON that deserializes to null such as the literal null, give the
    /// default settings of the type.
    /// </summary>
    private static T Read<T>(string? data) where T : EmailNotificationData, new()
        => string.IsNullOrEmpty(data) ? new T() : JsonSerializer.Deserialize<T>(data, SystemTextJsonOptions.CamelCase) ?? new T();

    /// <summary>
    /// Get, Update and ReloadInCache all build their key here, so id 7 is cached under
    /// EmailNotification_7.
    /// </summary>
    private static string CacheKey(int id) => "EmailNotification_" + id;
}
