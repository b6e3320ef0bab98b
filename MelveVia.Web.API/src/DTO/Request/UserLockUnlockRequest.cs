/*
 * Carries a user id and a flag saying whether to lock or unlock that user; the nested validator
 * rejects a missing or empty user id with the user-not-exists message.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class UserLockUnlockRequest
{
    [AuthorizationMap(ParameterMap.UserId)]
    public string UserId { get; set; } = string.Empty;

    public bool EnableLockout { get; set; }

    public class UserLockUnlockValidator : AbstractValidator<UserLockUnlockRequest>
    {
        public UserLockUnlockValidator()
        {
            RuleFor(x => x.UserId).NotEmpty().WithMessage(SystemResources.User_NotExists);
        }
    }
}
