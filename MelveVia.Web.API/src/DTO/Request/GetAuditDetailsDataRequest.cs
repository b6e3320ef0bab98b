/*
 * Holds an integer audit id for an audit-details lookup; the validator rejects 0, the value an
 * absent id leaves, while negative ids pass.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetAuditDetailsDataRequest
{
    [AuthorizationMap(ParameterMap.AuditId)]
    public int AuditId { get; set; }
}

public class GetAuditDetailsDataRequestValidator : AbstractValidator<GetAuditDetailsDataRequest>
{
    public GetAuditDetailsDataRequestValidator()
    {
        RuleFor(x => x.AuditId).NotEmpty().WithMessage("Invalid audit id");
    }
}
