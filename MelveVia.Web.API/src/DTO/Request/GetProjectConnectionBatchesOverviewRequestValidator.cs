/*
 * Rejects a batches-overview request whose ProjectId is empty, using the shared IdIsRequired
 * message. NotEmpty on a Guid also fails for Guid.Empty, which an unbound id defaults to.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Validator for <see cref="GetProjectConnectionBatchesOverviewRequest" /> model.
/// </summary>
public class GetProjectConnectionBatchesOverviewRequestValidator : AbstractValidator<GetProjectConnectionBatchesOverviewRequest>
{
    public GetProjectConnectionBatchesOverviewRequestValidator()
    {
        RuleFor(request => request.ProjectId).NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
    }
}
