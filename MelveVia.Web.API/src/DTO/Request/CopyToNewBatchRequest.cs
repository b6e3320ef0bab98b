/*
 * Request to copy chosen migration items of a configuration into a new named batch of a given
 * type. Its validator checks every field except Tags.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Enums;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class CopyToNewBatchRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    public List<int> MigrationItemIds { get; set; } = [];
    public string NewBatchName { get; set; } = string.Empty;
    public BatchConfigurationType Type { get; set; }
    public string Tags { get; set; } = string.Empty;
}

public class CopyToNewBatchRequestValidator : AbstractValidator<CopyToNewBatchRequest>
{
    public CopyToNewBatchRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("ConfigurationId is required.");
        RuleFor(x => x.MigrationItemIds)
            .NotEmpty()
            .WithMessage("MigrationItemIds is required.");
        // This runs on each element as well as the list-level NotEmpty rule. An id of 0 or below
        // fails, so [5, -1] is rejected on the -1.
        RuleForEach(x => x.MigrationItemIds)
            .GreaterThan(0)
            .WithMessage("MigrationItemIds is required.");
        RuleFor(x => x.NewBatchName)
            .NotEmpty()
            .WithMessage("NewBatchName is required.");
        // IsInEnum rejects numbers that match no defined BatchConfigurationType member, such as an
        // out-of-range value sent as a raw integer.
        RuleFor(x => x.Type)
            .IsInEnum()
            .WithMessage("Type must be a valid BatchConfigurationType value.");
    }
}
