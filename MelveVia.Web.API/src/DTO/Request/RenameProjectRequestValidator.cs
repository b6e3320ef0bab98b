/*
 * Declares the FluentValidation rules for renaming a project: both the project id and the new name
 * must be non-empty, and each fails with its own message.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class RenameProjectRequestValidator : AbstractValidator<RenameProjectRequest>
{
    public RenameProjectRequestValidator()
    {
        RuleFor(r => r.ProjectId)
            .NotEmpty()
            .WithMessage("Project id is required.");

        RuleFor(r => r.NewName)
            .NotEmpty()
            .WithMessage("Project name is required.");
    }
}
