/*
 * Holds a connection test request: an integer ConnectionId tagged with AuthorizationMap, and a
 * test type. Its validator checks only the connection ID, so any TestConnectionType value passes.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class StartTestConnectionRequest
{
    [AuthorizationMap(ParameterMap.ConnectionId)]
    public int ConnectionId { get; set; }

    public TestConnnectionType TestConnectionType { get; set; }
}

public class StartTestConnectionRequestValidator : AbstractValidator<StartTestConnectionRequest>
{
    public StartTestConnectionRequestValidator()
    {
        RuleFor(x => x.ConnectionId)
            .GreaterThan(-1)
            .WithMessage("A valid connection ID must be provided.");
    }
}
