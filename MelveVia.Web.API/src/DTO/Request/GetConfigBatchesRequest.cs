/*
 * Carries a project Guid for listing configuration batches; the validator rejects the default Guid
 * with "Invalid project id".
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetConfigBatchesRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class GetConfigBatchesRequestValidator : AbstractValidator<GetConfigBatchesRequest>
{
    public GetConfigBatchesRequestValidator()
    {
        RuleFor(x => x.ProjectId).NotEmpty().WithMessage("Invalid project id");
    }
}
