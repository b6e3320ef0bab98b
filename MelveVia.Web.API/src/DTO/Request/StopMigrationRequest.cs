/*
 * Carries the configuration ID for stopping a migration. The validator rejects Guid.Empty, which
 * is also an unset property's value.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class StopMigrationRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class StopMigrationRequestValidator : AbstractValidator<StopMigrationRequest>
{
    public StopMigrationRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");
    }
}
