/*
 * Declares FluentValidation rules for SharePoint settings: admin account, domain and version are
 * checked on every run, the three URLs only when given, and the password only on request.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class SharepointConnectionSettingsValidator : AbstractValidator<SharepointConnectionSettingsDto>
{
    public SharepointConnectionSettingsValidator()
    {
        RuleFor(c => c.AdminDetails).NotEmpty().WithMessage("AdminDetails are required.");

        // Rules in this named set run only when the caller asks for the "AdminPassword" rule set,
        // so a plain Validate call leaves the password unchecked.
        RuleSet("AdminPassword", () =>
        {
            RuleFor(c => c.AdminPassword).NotEmpty().WithMessage("AdminPassword is required.");
        });

        RuleFor(c => c.DomainName).NotEmpty().WithMessage("DomainName is required.");
        RuleFor(c => c.SharePointVersion).IsInEnum().WithMessage("Invalid SharePoint version.");
        // Allows one optional backslash between two name parts, so "CORP\admin" and "admin.user"
        // match; a single character fails, and an empty value fails here as well as above.
        RuleFor(c => c.AdminDetails)
            .Matches(@"^[\w\.-]+\\?[\w\.-]+$")
            .WithMessage("Admin username must contain only letters, numbers, dots, hyphens, and underscores.");

        RuleFor(c => c.MySitesUrl)
           .Matches(@"^https?://[^\s]+(?::\d{1,5})?/?$")
           .When(c => !string.IsNullOrEmpty(c.MySitesUrl))
           .WithMessage("MySites URL must be a valid HTTP address without special characters.");

        RuleFor(c => c.SharepointUrl)
            .Matches(@"^https?://[^\s]+(?::\d{1,5})?/?$")
            .When(c => !string.IsNullOrEmpty(c.SharepointUrl))
            .WithMessage("SharePoint URL must be a valid HTTP address without special characters.");

        RuleFor(c => c.CentralAdministrationUrl)
            .Matches(@"^https?://[^\s]+(?::\d{1,5})?/?$")
            .When(c => !string.IsNullOrEmpty(c.CentralAdministrationUrl))
           .WithMessage("Central Administration URL must be a valid HTTP address without special characters.");
    }
}
