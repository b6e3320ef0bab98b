/*
 * Selects platforms by connection type. The validator rejects any value not defined in
 * PlatformConnectionType, such as an out-of-range cast integer.
 */
using MelveVia.Migrate.Migration.Core;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetPlatformsRequest
{
  public PlatformConnectionType ConnectionType { get; set; }
}

public class GetPlatformsRequestValidator : AbstractValidator<GetPlatformsRequest>
{
  public GetPlatformsRequestValidator()
  {
    RuleFor(e => e.ConnectionType).IsInEnum().WithMessage(Messages.Migrate.MigrationTypeInvalid);
  }
}
