/*
 * Request to create an Azure AD application on a platform connection. Every property is marked
 * required, so object initializers must set them all, and the validator then checks their values.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class CreateAzureAdApplicationRequest
{
    [AuthorizationMap(ParameterMap.ConnectionId)]
    public required int PlatformConnectionId { get; set; }
    public required AzureEnvironment AzureEnvironment { get; set; }
    public required string Domain { get; set; }
    public required string GraphToken { get; set; }
}

public class CreateAzureAdApplicationRequestValidator : AbstractValidator<CreateAzureAdApplicationRequest>
{
    public CreateAzureAdApplicationRequestValidator()
    {
        // The required modifier only forces the property to be assigned, so 0 can still arrive.
        // This rule rejects 0 and negative values.
        RuleFor(x => x.PlatformConnectionId)
            .GreaterThan(0)
            .WithMessage("PlatformConnectionId is required.");

        RuleFor(x => x.AzureEnvironment)
            .IsInEnum()
            .WithMessage("AzureEnvironment is required.");

        // NotEmpty rejects null, empty and whitespace-only strings, and the same applies to
        // GraphToken below.
        RuleFor(x => x.Domain)
            .NotEmpty()
            .WithMessage("Domain is required.");

        RuleFor(x => x.GraphToken)
            .NotEmpty()
            .WithMessage("GraphToken is required.");
    }
}
