/*
 * Carries a configuration ID and a list of tags for a batch. Only the ID is validated; any tag
 * list, including an empty one, passes.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class UpdateBatchTagsRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public List<string> Tags { get; set; } = [];
}

public class UpdateBatchTagsRequestValidator : AbstractValidator<UpdateBatchTagsRequest>
{
    public UpdateBatchTagsRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");
    }
}
