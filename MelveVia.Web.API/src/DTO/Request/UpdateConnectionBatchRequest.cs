/*
 * Carries a configuration ID plus optional batch name, migration phase and tags, each nullable.
 * The validator requires a non-empty ConfigurationId and, only when a phase is present, checks it
 * against the MigrationPhase enum.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class UpdateConnectionBatchRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    public string? BatchName { get; set; }
    public MigrationPhase? MigrationPhase { get; set; }
    public string? Tags { get; set; }
}

public class UpdateConnectionBatchRequestValidator : AbstractValidator<UpdateConnectionBatchRequest>
{
    public UpdateConnectionBatchRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");

        // Null skips this rule through the When clause; a value cast from an integer the enum does
        // not define fails IsInEnum.
        RuleFor(x => x.MigrationPhase)
            .IsInEnum()
            .When(x => x.MigrationPhase.HasValue)
            .WithMessage("MigrationPhase must be a valid enum value.");
    }
}
