/*
 * Binds a configuration Guid for batch-items init data; NotEmpty turns the default Guid, which a
 * missing value leaves behind, into a validation error.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetBatchItemsInitDataRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class GetBatchItemsInitDataRequestValidator : AbstractValidator<GetBatchItemsInitDataRequest>
{
    public GetBatchItemsInitDataRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("Invalid configuration id");
    }
}
