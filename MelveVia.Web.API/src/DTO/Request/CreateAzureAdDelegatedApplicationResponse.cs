/*
 * Request for a delegated Azure AD application, paired with a validator that checks the connection
 * id is above 0 and the environment is a defined AzureEnvironment value.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class CreateAzureAdDelegatedApplicationRequest
{
    [AuthorizationMap(ParameterMap.ConnectionId)]
    public int PlatformConnectionId { get; set; }
    public AzureEnvironment AzureEnvironment { get; set; }
    /// <summary>
    /// The validator below has no rule for RedirectBase, so its value is not checked.
    /// </summary>
    public string RedirectBase { get; set; }
}

public class CreateAzureAdDelegatedApplicationResponse : AbstractValidator<CreateAzureAdDelegatedApplicationRequest>
{
    public CreateAzureAdDelegatedApplicationResponse()
    {
        RuleFor(x => x.PlatformConnectionId).GreaterThan(0).WithMessage("PlatformConnectionId is required.");
        RuleFor(x => x.AzureEnvironment).IsInEnum().WithMessage("AzureEnvironment is required.");
    }
}
