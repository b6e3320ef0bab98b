
/*
 * Bundles the project list and the current project, the email template list and the current
 * template, and short configuration entries; every member starts as an empty instance, so none is
 * null after construction.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class EmailTemplatesResponse
	{
		public List<ProjectDto> Projects { get; set; } = [];
		public ProjectDto CurrentProject { get; set; } = new();

		public List<BaseEmailTemplateDto> EmailNotifications { get; set; } = [];
		public EmailTemplateDto CurrentEmailNotification { get; set; } = new();

		public List<ConfigurationShortDto> ProjectConfigurations { get; set; } = [];
	}
}
