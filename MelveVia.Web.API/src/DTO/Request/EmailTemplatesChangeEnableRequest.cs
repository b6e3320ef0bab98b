/*
 * Identifies an email template within a project whose enabled state is to be changed; both ids
 * must be set.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class EmailTemplatesChangeEnableRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
    public int EmailTemplateId { get; set; }
}

public class EmailTemplatesChangeEnableRequestValidator : AbstractValidator<EmailTemplatesChangeEnableRequest>
{
    public EmailTemplatesChangeEnableRequestValidator()
    {
        RuleFor(v => v.ProjectId).NotEmpty().WithMessage("ProjectId is required.");
        // For an int, NotEmpty rejects only 0, so negative ids still pass.
        RuleFor(v => v.EmailTemplateId).NotEmpty().WithMessage("EmailTemplateId is required.");
    }
}
