using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Request object for scan results retrieval.
/// </summary>
public class GetScanHistoryDataRequest
{
    /// <summary>
    ///     Configuration identifier.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

/// <summary>
///     Validator for <see cref="GetScanHistoryDataRequest" /> model.
/// </summary>
public class GetScanHistoryDataRequestValidator : AbstractValidator<GetScanHistoryDataRequest>
{
    /// <summary>
    /// The configuration id is the only input, so rejecting Guid.Empty is the whole validation.
    /// </summary>
    public GetScanHistoryDataRequestValidator() =>
        RuleFor(dto => dto.ConfigurationId)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
}
