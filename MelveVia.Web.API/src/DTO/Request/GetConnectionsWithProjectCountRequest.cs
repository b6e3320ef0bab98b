/*
 * Carries an optional connection type; IsInEnum rejects numbers outside
 * PlatformProjectConnectionType's defined values, while a null ConnectionType passes validation.
 */
using MelveVia.Migrate.Migration.Core.Enums;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetConnectionsWithProjectCountRequest
{
    public PlatformProjectConnectionType? ConnectionType { get; set; }
}

public class GetConnectionsWithProjectCountRequestValidator : AbstractValidator<GetConnectionsWithProjectCountRequest>
{
    public GetConnectionsWithProjectCountRequestValidator()
    {
        RuleFor(x => x.ConnectionType).IsInEnum().WithMessage("Invalid platform type");
    }
}
