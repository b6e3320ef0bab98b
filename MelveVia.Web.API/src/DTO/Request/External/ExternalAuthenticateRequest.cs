/*
 * Carries a customer id, a login and optional contact details for external authentication.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request.External;

public class ExternalAuthenticateRequest
{
    public string CustomerId { get; set; } = string.Empty;
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string Login { get; set; } = string.Empty;

    public class Validator : AbstractValidator<ExternalAuthenticateRequest>
    {
        public Validator()
        {
            // Only these two are required; NotEmpty fails on null, empty or whitespace text.
            RuleFor(v => v.CustomerId).NotEmpty();
            RuleFor(v => v.Login).NotEmpty();
        }
    }
}
