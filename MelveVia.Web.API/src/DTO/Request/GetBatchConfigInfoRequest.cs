/*
 * Binds a configuration Guid for batch configuration info; the validator rejects the default Guid
 * with the message "Invalid configuration id".
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetBatchConfigInfoRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class GetBatchConfigInfoRequestValidator : AbstractValidator<GetBatchConfigInfoRequest>
{
    public GetBatchConfigInfoRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("Invalid configuration id");
    }
}
