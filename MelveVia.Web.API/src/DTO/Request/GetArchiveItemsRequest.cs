/*
 * Binds a configuration Guid for archive items and validates it with FluentValidation; NotEmpty
 * rejects the default Guid, so an unset ConfigurationId fails.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetArchiveItemsRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class GetArchiveItemsRequestValidator : AbstractValidator<GetArchiveItemsRequest>
{
    public GetArchiveItemsRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("Invalid configuration id");
    }
}
