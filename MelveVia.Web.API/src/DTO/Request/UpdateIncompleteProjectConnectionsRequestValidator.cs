/*
 * Validates a request to update a project's connections. The project ID must be present, and at
 * least one of the source and destination connection IDs must be given, because each is required
 * only when the other is missing.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class UpdateIncompleteProjectConnectionsRequestValidator : AbstractValidator<UpdateIncompleteProjectConnectionsRequest>
    {
        public UpdateIncompleteProjectConnectionsRequestValidator()
        {
            RuleFor(e => e.ProjectId)
                .NotEmpty()
                .WithMessage("Project ID is required");

            // If both IDs are null, both rules fail and two errors come back. If either one has a
            // value, neither rule is run.
            RuleFor(e => e.SourceConnectionId)
                .NotNull()
                .When(e => !e.DestinationConnectionId.HasValue)
                .WithMessage("Source connection ID is required when destination connection ID is not provided");

            RuleFor(e => e.DestinationConnectionId)
                .NotNull()
                .When(e => !e.SourceConnectionId.HasValue)
                .WithMessage("Destination connection ID is required when source connection ID is not provided");
        }
    }
}
