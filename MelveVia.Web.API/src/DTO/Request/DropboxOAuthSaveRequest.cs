/*
 * Carries a key to save for a Dropbox OAuth connection; its validator requires a positive
 * connection id and a non-blank key.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DropboxOAuthSaveRequest
{
    [AuthorizationMap(ParameterMap.ConnectionId)]
    public int ConnectionId { get; set; }
    public string Key { get; set; } = string.Empty;
}

public class DropboxOAuthSaveRequestValidator : AbstractValidator<DropboxOAuthSaveRequest>
{
    public DropboxOAuthSaveRequestValidator()
    {
        // An omitted id stays 0 and fails here.
        RuleFor(v => v.ConnectionId).GreaterThan(0).WithMessage("ConnectionId must be greater than 0.");
        RuleFor(v => v.Key).NotEmpty().WithMessage("Key is required.");
    }
}
