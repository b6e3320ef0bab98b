/*
 * Requires every field of a large archive report upload: a ConfigurationId other than Guid.Empty,
 * and a file name and path that are not empty.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class UploadLargeArchiveReportRequestValidator : AbstractValidator<UploadLargeArchiveReportRequest>
    {
        public UploadLargeArchiveReportRequestValidator()
        {
            RuleFor(e => e.ConfigurationId)
                .NotEmpty();

            RuleFor(e => e.FileName)
                .NotEmpty();

            RuleFor(e => e.FilePath)
                .NotEmpty();
        }
    }
}
