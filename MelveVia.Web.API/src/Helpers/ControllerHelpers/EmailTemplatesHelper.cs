/*
 * Serves the email-template screens. It loads a customer's projects and their email notification
 * templates, toggles a template's enabled flag, and validates and saves template edits. Reads go
 * through the repositories and the notifications manager. After each write, the gRPC email
 * notifications client built in the constructor is told to reload the changed template, and
 * SaveEmailTemplate also refreshes the manager's cache. Unexpected exceptions are logged and
 * replaced by a generic BadRequestException. The NotFoundException and BadRequestException that
 * the write methods throw on purpose pass through unchanged.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.Models;
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Models.EmailNotifications;
using ObbeNo.Domain.Notification;
using ObbeNo.Localization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class EmailTemplatesHelper : IEmailTemplatesHelper
{
	private readonly ILogger<EmailTemplatesHelper> _logger;
	private readonly IUserInfoProvider _userInfoProvider;
	private readonly IProjectRepository _projectRepository;
	private readonly IEmailNotificationsManager _emailNotificationsManager;
	private readonly IConfigurationRepository _configurationRepository;
	private readonly ILocalizationProvider _localizationProvider;
	private readonly IEmailNotificationsRepository _emailNotificationsRepository;
	private readonly IGrpcClientsFactory _grpcClientsFactory;
	private readonly IEmailNotificationsService _emailNotificationsService;
	private readonly INotificationPublisher _notificationPublisher;

	public EmailTemplatesHelper(ILogger<EmailTemplatesHelper> logger,
		IUserInfoProvider userInfoProvider,
		IProjectRepository projectRepository,
		IEmailNotificationsManager emailNotificationsManager,
		IConfigurationRepository configurationRepository,
		ILocalizationProvider localizationProvider,
		IEmailNotificationsRepository emailNotificationsRepository,
		IGrpcClientsFactory grpcClientsFactory,
		INotificationPublisher notificationPublisher)
	{
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
		_projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
		_emailNotificationsManager = emailNotificationsManager ??
									 throw new ArgumentNullException(nameof(emailNotificationsManager));
		_configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
		_localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
		_emailNotificationsRepository = emailNotificationsRepository ?? throw new ArgumentNullException(nameof(emailNotificationsRepository));
		_grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
		_notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));

		// The client is created once per helper and shared by both write methods.
		_emailNotificationsService = _grpcClientsFactory.BuildEmailNotificationsClientService();
	}

	/// <summary>
	/// Every failure here, including a missing project or template type, reaches the caller only as
	/// a generic BadRequestException; the details go to the log.
	/// </summary>
	public EmailTemplatesResponse GetEmailTemplatesData(Guid? id, EmailNotificationType type)
	{
		try
		{
			return GetEmailTemplatesDataInternal(id, type);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, $"Error: GetEmailTemplatesData with ...");
			throw new BadRequestException($"Something went wrong. Please try again.");
		}
	}

	public async Task<int> ChangeEnabledStatus(EmailTemplatesChangeEnableRequest data)
	{
		ThrowIf.Argument.IsNull(data);

		try
		{
			// The template is looked up inside the given project's list, so a template id from
			// another project yields NotFoundException.
			var model = _emailNotificationsRepository.Get(data.ProjectId)
				.FirstOrDefault(x => x.Id == data.EmailTemplateId);

			if (model != null)
			{
				// The current value is flipped rather than taken from the request, so sending the
				// same request twice restores the original state.
				model.Enable = !model.Enable;
				_emailNotificationsManager.Update((EmailNotificationModel)model);

                // The reload runs after the update so the notification service sees the new flag.
                await _emailNotificationsService.ReloadEmailTemplate(model.Id);

                return model.Id;
			}

			throw new NotFoundException("Data not found");
		}
		catch (NotFoundException)
		{
			// Without this clause the general catch below would turn a missing template into
			// BadRequestException.
			throw;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, $"Error: SaveEmailTemplate with ...");
			throw new BadRequestException($"Something went wrong. Please try again.");
		}
	}

	public async Task<int> SaveEmailTemplate(EmailTemplateSaveRequest data)
	{
		ThrowIf.Argument.IsNull(data);

		try
		{
			// A null result falls through to the NotFoundException at the end of the block.
			var model = _emailNotificationsManager.Get(data.Id);

			if (model != null)
			{
				// Validation runs before any field is assigned, so a rejected request leaves the
				// model untouched; the BadRequestException is rethrown unchanged by the catch
				// below.
				if(!IsValidEmailTemplate(data))
				{
					_notificationPublisher.PublishUserErrorNotification("BadRequest", "email_validation_errors");
					throw new BadRequestException("Email template in incorrect");
				}

				model.Enable = data.Enable;
				model.Address = data.Address;
				model.Body = data.Body;
				model.Subject = data.Subject;
				model.LocalTimeZone = data.LocalTimeZone;

				// The request payload is turned into a string and deserialized with camelCase
				// options into the data type matching the model's concrete class; models of any
				// other class keep their existing Data.
				if (model is MigrationSummaryEmailNotificationModel migrationSummaryEmailNotificationModel)
					migrationSummaryEmailNotificationModel.Data = JsonSerializer
						.Deserialize<MigrationSummaryEmailNotificationData>(
							data.Data.ToString(), SystemTextJsonOptions.CamelCase);
				else if (model is ScheduledEmailNotificationModel scheduledEmailNotificationModel)
					scheduledEmailNotificationModel.Data = JsonSerializer
						.Deserialize<ScheduledEmailNotificationData>(
							data.Data.ToString(), SystemTextJsonOptions.CamelCase);
				else if (model is MigrationItemFailedNotificationModel migrationItemFailedNotificationModel)
					migrationItemFailedNotificationModel.Data = JsonSerializer
						.Deserialize<MigrationItemFailedNotificationData>(
							data.Data.ToString(), SystemTextJsonOptions.CamelCase);
				else if(model is MigrationItemCompletedEmailNotificationModel migrationItemCompleted)
					migrationItemCompleted.Data = JsonSerializer
						.Deserialize<UserCompletedEmailNotificationData>(
							data.Data.ToString(), SystemTextJsonOptions.CamelCase);

				// Persist first, then notify the user, then reload the template in the gRPC
				// service and in the manager's cache.
				_emailNotificationsManager.Update(model);
				_notificationPublisher.PublishCustomerInfoNotification("Success", "email_save_success");

                await _emailNotificationsService.ReloadEmailTemplate(data.Id);

                _emailNotificationsManager.ReloadInCache(data.Id);

				return model.Id;
			}

			throw new NotFoundException($"Data not found");
		}
		catch (BadRequestException)
		{
			throw;
		}
		catch (NotFoundException)
		{
			throw;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, $"Error: SaveEmailTemplate with ...");
			throw new BadRequestException($"Something went wrong. Please try again.");
		}
	}

	private EmailTemplatesResponse GetEmailTemplatesDataInternal(Guid? id, EmailNotificationType type)
	{
		var model = new EmailTemplatesResponse
		{
			Projects = new List<ProjectDto>()
		};

		// Only projects of the current user's customer are listed, ordered by Domain.
		var userInfo = _userInfoProvider.CurrentUser;
		var customerId = userInfo.CustomerId;

		var projects = _projectRepository.GetProjectsByCustomerId(customerId)
			.OrderBy(p => p.Domain).ToList();

		if (projects.Count > 0)
			model.Projects = projects.Select(project => CreateProjectData(project)).ToList();

		// Selection uses the explicit id, falling back to the user's current ProjectId. If neither
		// matches, the first project by domain is chosen. For example, with id null and a
		// ProjectId outside the customer's list, the alphabetically first domain becomes current.
		var selectedProject = model.Projects.FirstOrDefault(p => p.Id == (id ?? _userInfoProvider.ProjectId));

		if (selectedProject != null)
		{
			selectedProject.IsSelected = true;
			model.CurrentProject = selectedProject;
		}
		else if (model.Projects.Count > 0)
		{
			model.Projects.First().IsSelected = true;
			model.CurrentProject = model.Projects.First();
		}

		// CurrentProject is assigned above only when the customer has at least one project.
		var emailRecords = _emailNotificationsManager.Get(model.CurrentProject.Id)
			.Select(CreateEmailTemplateData).ToList();

		model.EmailNotifications = emailRecords
			.Cast<BaseEmailTemplateDto>().ToList();

		// First throws when the project has no template of the requested type; the public wrapper
		// turns that into BadRequestException.
		model.CurrentEmailNotification = emailRecords.First(x => x.Type == type);
		model.CurrentEmailNotification.Parameters = _emailNotificationsManager
			.GetParameters(_localizationProvider, type);

		// Only the scheduled-notification view receives the project's configuration list.
		if(type == EmailNotificationType.ScheduledNotification)
		{
			model.ProjectConfigurations = _configurationRepository
				.GetConfigurationsByProjectId(model.CurrentProject.Id, false)
				.Select(x => new ConfigurationShortDto
				{
					Key = x.Id,
					Value = x.Name
				}).OrderBy(x => x.Value).ToList();

			// The "None" entry with Guid.Empty is inserted after sorting so it stays first
			// whatever the configuration names are.
			model.ProjectConfigurations.Insert(0, new ConfigurationShortDto
			{
				Key = Guid.Empty,
				Value = "None"
			});
		}

        return model;
	}

	/// <summary>
	/// GetNameByType throws for types it does not list, so a single such template makes the whole
	/// load fail.
	/// </summary>
	private EmailTemplateDto CreateEmailTemplateData(EmailNotificationModel model)
	{
		return new EmailTemplateDto
		{
			Id = model.Id,
			Address = model.Address,
			Subject = model.Subject,
			Body = model.Body,
			Enable = model.Enable,
			Type = model.Type,
			Name = GetNameByType(model.Type),
			Data = GetDataByType(model)
		};
	}

	private ProjectDto CreateProjectData(ObbeNo.DataAccess.Models.ProjectEntry emailNotification)
	{
		if (emailNotification == null)
		{
			throw new ArgumentNullException("emailNotification");
		}

		var notification = new ProjectDto
		{
			Id = emailNotification.Id,
			Domain = emailNotification.Domain
		};

		return notification;
	}

	/// <summary>
	/// Data is returned only when both the Type and the concrete model class match; Started, Error
	/// or a mismatched class give null.
	/// </summary>
	private object? GetDataByType(EmailNotificationModel model)
	{
		object? data = null;

		switch (model.Type)
		{
			case EmailNotificationType.End when model is MigrationSummaryEmailNotificationModel migrationSummaryEmailNotificationModel:
				data = migrationSummaryEmailNotificationModel.Data;
				break;
			case EmailNotificationType.ScheduledNotification
				when model is ScheduledEmailNotificationModel scheduledEmailNotificationModel:
				data = scheduledEmailNotificationModel.Data;
				break;
			case EmailNotificationType.MigrationItemCompleted
				when model is MigrationItemCompletedEmailNotificationModel migrationItemCompletedEmailNotificationModel:
				data = migrationItemCompletedEmailNotificationModel.Data;
				break;
			case EmailNotificationType.MigrationItemFailed
				when model is MigrationItemFailedNotificationModel migrationItemFailedNotificationModel:
				data = migrationItemFailedNotificationModel.Data;
				break;
		}

		return data;
	}

	private string GetNameByType(EmailNotificationType type)
	{
		switch (type)
		{
			case EmailNotificationType.ScheduledNotification:
				return "Migration scheduled notification template";
			case EmailNotificationType.MigrationItemCompleted:
				return "Migration item completed notification template";
			case EmailNotificationType.Started:
				return "Migration started notification template";
			case EmailNotificationType.End:
				return "Migration end email notification template";
			case EmailNotificationType.Error:
				return "Error email notification template";
			case EmailNotificationType.MigrationItemFailed:
				return "Migration item failed email notification template";
			default:
				throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Checks run in order: addresses, subject, body, then the include tag; the first failure
	/// returns false.
	/// </summary>
	private bool IsValidEmailTemplate(EmailTemplateSaveRequest request)
	{
		string[] addressesForCheck = string.IsNullOrEmpty(request.Address) ?
			[] : request.Address?.Split(';');
		// The domain needs no dot, so "user@localhost" matches, while spaces or a second '@' do
		// not.
		var regex = new Regex("^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\\.[a-zA-Z0-9-]+)*$");

		if (addressesForCheck != null && addressesForCheck.Any(x => !regex.IsMatch(x.Trim())))
		{
			return false;
		}

		// Whitespace-only subjects and bodies are rejected as well as empty ones.
		if (string.IsNullOrEmpty(request.Subject) || request.Subject.Trim() == string.Empty)
		{
			return false;
		}

		if (string.IsNullOrEmpty(request.Body) || request.Body.Trim() == string.Empty)
		{
			return false;
		}

		// Only the text after the first "{% include " is examined. For example, "Hi {% include
		// _link %}" leaves "_link %}", which becomes empty after the replace and fails, while "{%
		// include report_link %}" leaves "report" and passes.
		if (request.Body.Contains("{% include "))
		{
			string[] arr = Regex.Split(request.Body, "{% include ");

			if (arr[1] != null)
			{
				string link = arr[1].Replace("_link %}", string.Empty);

				if (link == string.Empty)
				{
					return false;
				}
			}
		}

		return true;
	}
}
