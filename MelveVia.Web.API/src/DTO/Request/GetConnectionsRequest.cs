/*
 * Carries the requested connection type for a connections query, with a FluentValidation rule that
 * rejects values outside PlatformConnectionType.
 */
using MelveVia.Migrate.Migration.Core;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetConnectionsRequest
{
    public PlatformConnectionType ConnectionType { get; set; }
}

public class GetConnectionsRequestValidator : AbstractValidator<GetConnectionsRequest>
{
    public GetConnectionsRequestValidator()
    {
        // IsInEnum fails any number with no named member, such as an out-of-range integer.
        RuleFor(x => x.ConnectionType).IsInEnum().WithMessage("Invalid platform type");
    }
}
