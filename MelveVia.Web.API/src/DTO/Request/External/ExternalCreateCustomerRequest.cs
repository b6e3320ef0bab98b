/*
 * Carries a new customer's name, email and optional phone and address; the validator requires a
 * name and a non-blank email that passes the email-address check.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request.External;

public class ExternalCreateCustomerRequest
{
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Address { get; set; }

    public class Validator : AbstractValidator<ExternalCreateCustomerRequest>
    {
        public Validator()
        {
            RuleFor(v => v.Name).NotEmpty();
            RuleFor(v => v.Email).NotEmpty().EmailAddress();
        }
    }
}
