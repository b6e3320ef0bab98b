/*
 * Adds a ConfigurationId, tagged for authorization mapping, to the migration-items filter. The
 * validator checks only that ConfigurationId and none of the inherited filter fields.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetStatisticsRequest : MigrationItemsFilterDto
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class GetStatisticsRequestValidator : AbstractValidator<GetStatisticsRequest>
{
    public GetStatisticsRequestValidator() =>
        RuleFor(dto => dto.ConfigurationId)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
}
