/*
 * Holds an integer connection id for a connection-details lookup; NotEmpty fails only for 0, so a
 * request without the id is rejected.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetConnectionDetailsRequest
{
    [AuthorizationMap(ParameterMap.ConnectionId)]
    public int ConnectionId { get; set; }
}

public class GetConnectionDetailsRequestValidator : AbstractValidator<GetConnectionDetailsRequest>
{
    public GetConnectionDetailsRequestValidator()
    {
        RuleFor(x => x.ConnectionId).NotEmpty().WithMessage("Invalid configuration id");
    }
}
