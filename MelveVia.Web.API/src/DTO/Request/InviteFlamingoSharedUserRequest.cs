/*
 * Requests an invitation for a shared user identified by a string id, which its validator requires
 * to be non-blank.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class InviteFlamingoSharedUserRequest
{
    [AuthorizationMap(ParameterMap.UserId)]
    public string Id { get; set; } = string.Empty;
}

public class InviteFlamingoSharedUserRequestValidator : AbstractValidator<InviteFlamingoSharedUserRequest>
{
    public InviteFlamingoSharedUserRequestValidator()
    {
        // Whitespace-only ids also fail NotEmpty.
        RuleFor(e => e.Id).NotEmpty()
            .WithMessage("User Id is required.");
    }
}
