/*
 * Carries a platform connection ID and a client ID and secret for delegated credentials. All three
 * are required by the validator.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class UpdateDelegatedCredentialsRequest
{
    [AuthorizationMap(ParameterMap.ConnectionId)]
    public int PlatformConnectionId { get; set; }

    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
}

public class UpdateDelegatedCredentialsRequestValidator
    : AbstractValidator<UpdateDelegatedCredentialsRequest>
{
    public UpdateDelegatedCredentialsRequestValidator()
    {
        // Here zero is rejected: PlatformConnectionId 0, the value of an unset int, fails, and 1
        // passes.
        RuleFor(x => x.PlatformConnectionId)
            .GreaterThan(0)
            .WithMessage("A platform connection ID is required.");

        RuleFor(x => x.ClientId)
            .NotEmpty()
            .WithMessage("A client ID must be provided.");

        // NotEmpty fails on the default empty string, so leaving ClientId or ClientSecret unset
        // makes the request invalid.
        RuleFor(x => x.ClientSecret)
            .NotEmpty()
            .WithMessage("A client secret must be provided.");
    }
}
