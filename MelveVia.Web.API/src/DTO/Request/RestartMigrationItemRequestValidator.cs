/*
 * Checks a restart-item request for three things: a non-empty configuration Guid, a non-empty
 * import name, and a parallel migration type that is a defined member of its enum.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class RestartMigrationItemRequestValidator : AbstractValidator<RestartMigrationItemRequest>
{
    public RestartMigrationItemRequestValidator()
    {
        RuleFor(r => r.ConfigurationId)
            .NotEmpty()
            .WithMessage("Configuration Id is required.");

        RuleFor(r => r.MigrationItemImportName)
            .NotEmpty()
            .WithMessage("Migration item import name is required.");

        RuleFor(r => r.ParallelMigrationType)
             .IsInEnum()
             .WithMessage("Parallel migration type is required.");
    }
}
