/*
 * Rejects a domain replacement upload unless it has a configuration Guid other than Guid.Empty, a
 * file, and an Accept string that is neither null nor empty.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class UploadDomainReplacementFileRequestValidator : AbstractValidator<UploadDomainReplacementFileRequest>
    {
        public UploadDomainReplacementFileRequestValidator()
        {
            RuleFor(e => e.ConfigurationId)
                .NotEmpty();

            RuleFor(e => e.UploadedFile)
                .NotNull();

            RuleFor(e => e.Accept)
                .NotEmpty();
        }
    }
}
