/*
 * Accepts a configuration upload only when ConfigurationXmlFilePath is neither null nor empty. No
 * rule here covers the other fields.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class UploadConfigurationRequestValidator : AbstractValidator<UploadConfigurationRequest>
    {
        public UploadConfigurationRequestValidator()
        {
            RuleFor(e => e.ConfigurationXmlFilePath)
                .NotEmpty();

            RuleFor(e => e.ConfigurationXmlFilePath)
                .NotEmpty();
        }
    }
}
