/*
 * Adds rules for the connection settings on top of the shared Microsoft 365 settings rules. The
 * two SharePoint site URLs depend on HybridEnvironment. The admin URL and the test group email are
 * checked against patterns only when they are given.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections
{
  public class Microsoft365ConnectionSettingsValidator : Microsoft365SettingsValidator<Microsoft365ConnectionSettingsDto>
  {
    public Microsoft365ConnectionSettingsValidator()
    {
      // A hybrid setup needs both on-premises site URLs. A null, empty or whitespace value fails
      // NotEmpty.
      When((x) => x.HybridEnvironment, () =>
      {
        RuleFor((x) => x.TeamSitesUrl)
          .NotEmpty()
          .WithMessage("The Team Sites URL is a required setting");
        RuleFor((x) => x.MySitesUrl)
          .NotEmpty()
          .WithMessage("The My Sites URL is a required setting");
      });

      // Without hybrid, both site URLs must be null or empty.
      When((x) => !x.HybridEnvironment, () =>
      {
        RuleFor((x) => x.TeamSitesUrl)
          .Empty()
          .WithMessage("The Team Sites URL should be left blank");
        RuleFor((x) => x.MySitesUrl)
          .Empty()
          .WithMessage("The My Sites URL should be left blank");
      });

      RuleFor((x) => x.SharePointAdminUrl)
        .Matches("https://.*-admin.(sharepoint|spoppe).(com|us|cn|de)/?")
        .WithMessage("The SharePoint admin URL was invalid")
        .When((x) => !string.IsNullOrEmpty(x.SharePointAdminUrl));

      // A blank test group email is allowed, because this rule is skipped.
      RuleFor((x) => x.TestMicrosoft365GroupEmail)
        .Matches(@"[\w\-\\.+]+@([\w-]+\.)+[\w-]{2,11}")
        .WithMessage("Must be a valid email address")
        .When((x) => !string.IsNullOrEmpty(x.TestMicrosoft365GroupEmail));
    }
  }
}
