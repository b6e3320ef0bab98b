/*
 * Carries notification ids to mark as viewed; the validator fails on a null or empty list, but
 * duplicate or zero ids pass.
 */
namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class SetAsViewedRequest
{
    public List<long> NotificationIds { get; set; } = [];
}

public class SetAsViewedRequestValidator : AbstractValidator<SetAsViewedRequest>
{
    public SetAsViewedRequestValidator()
    {
        RuleFor(e => e.NotificationIds)
            .NotEmpty().WithMessage("NotificationIds is required.");
    }
}
