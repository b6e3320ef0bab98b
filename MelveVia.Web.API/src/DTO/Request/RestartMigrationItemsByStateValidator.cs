/*
 * Requires a non-empty configuration id and checks that every entry of States is a defined enum
 * member. An empty States list passes, because no entry is checked.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class RestartMigrationItemsByStateValidator : AbstractValidator<RestartMigrationItemsByStateRequest>
{
    public RestartMigrationItemsByStateValidator()
    {
        RuleFor(r => r.ConfigurationId)
            .NotEmpty()
            .WithMessage("Configuration Id is required.");

        RuleForEach(r => r.States)
            .IsInEnum()
            .WithMessage("Restartable migration item state is required.");
    }
}
