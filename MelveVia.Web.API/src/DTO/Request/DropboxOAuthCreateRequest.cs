/*
 * Carries the admin email for creating a Dropbox OAuth entry, and the validator rejects an email
 * that is null, empty or only whitespace.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DropboxOAuthCreateRequest
{
    public string AdminEmail { get; set; } = string.Empty;
}

public class DropboxOAuthCreateRequestValidator : AbstractValidator<DropboxOAuthCreateRequest>
{
    public DropboxOAuthCreateRequestValidator()
    {
        RuleFor(x => x.AdminEmail)
            .NotEmpty().WithMessage("AdminEmail is required.");
    }
}
