/*
 * Requires a file and a non-empty Accept string for a general upload. Platform is not checked
 * here.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class UploadFileRequestValidator : AbstractValidator<UploadFileRequest>
    {
        public UploadFileRequestValidator()
        {
            RuleFor(e => e.UploadedFile)
                .NotNull();

            RuleFor(e => e.Accept)
                .NotEmpty();
        }
    }
}
