/*
 * Rejects a bulk retry request whose configuration id is Guid.Empty, the only Guid value that
 * NotEmpty refuses.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class RetryFailedItemsBulkRequestValidator : AbstractValidator<RetryFailedItemsBulkRequest>
{
    public RetryFailedItemsBulkRequestValidator()
    {
        RuleFor(r => r.ConfigurationId)
            .NotEmpty()
            .WithMessage("Configuration Id is required.");
    }
}
