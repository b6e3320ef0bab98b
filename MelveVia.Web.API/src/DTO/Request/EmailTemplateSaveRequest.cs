/*
 * Carries the fields for saving an email template, whose validator checks only that Id is at least
 * 1.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class EmailTemplateSaveRequest
{
    public int Id { get; set; }
    public string Address { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public int? LocalTimeZone { get; set; }
    public string Body { get; set; } = string.Empty;
    public object? Data { get; set; }
    public bool Enable { get; set; }
}

public class EmailTemplateSaveRequestValidator : AbstractValidator<EmailTemplateSaveRequest>
{
    public EmailTemplateSaveRequestValidator()
    {
        // Address, Subject, Body and Data are not checked, so empty strings pass; an Id of 0
        // fails.
        RuleFor(v => v.Id).GreaterThanOrEqualTo(1).WithMessage("Id must be greater than or equal to 1.");
    }
}
