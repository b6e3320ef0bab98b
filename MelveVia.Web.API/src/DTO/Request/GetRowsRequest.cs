/*
 * Defines the rows request, naming a configuration and a relative path, and its validator. The
 * validator rejects an empty ConfigurationId with IdIsRequired and an empty RelativePath with
 * ValueIsRequired.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetRowsRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public string RelativePath { get; set; } = string.Empty;
}

public class GetRowsRequestValidator : AbstractValidator<GetRowsRequest>
{
    public GetRowsRequestValidator()
    {
        RuleFor(dto => dto.ConfigurationId)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);

        RuleFor(dto => dto.RelativePath)
            .NotEmpty().WithMessage(ValidationConstants.ValueIsRequired);
    }
}
